/*
 * Declares a delegate taking one bool and returning nothing, used for login-state callbacks.
 */
namespace Com.Dalvedex.Service
{
	public partial class JavaScriptInterop
	{
		public delegate void LoginStateChanged(bool isLogin);
	}
}
