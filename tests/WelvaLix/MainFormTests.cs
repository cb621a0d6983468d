using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Dalvedex.Tests
{
    public class WelvaLixMainFormTests
    {
        [Fact]
        public void OkWritesStoreTypeAndEditionIntoAlsaTecConfig()
        {
            string dir = Path.GetDirectoryName(typeof(WelvaLix.MainForm).Assembly.Location);
            string config = Path.Combine(dir, "AlsaTec.exe.Config");
            string original = File.ReadAllText(config);
            try
            {
                using (var form = new WelvaLix.MainForm())
                {
                    Ui.Field<RadioButton>(form, "IsSingleStore1").Checked = true;
                    Ui.Field<RadioButton>(form, "StoreType4").Checked = true;
                    Ui.Field<CheckBox>(form, "Other3").Checked = true;
                    Ui.Invoke(form, "btnOK_Click");
                }
                var doc = new XmlDocument();
                doc.Load(config);
                Assert.Equal("3", doc.SelectSingleNode("//add[@key='appver']/@value").Value);
                Assert.Equal("12", doc.SelectSingleNode("//add[@key='runmode']/@value").Value);
                Assert.Equal("0", doc.SelectSingleNode("//add[@key='useweixin']/@value").Value);
            }
            finally
            {
                File.WriteAllText(config, original);
            }
        }
    }
}
