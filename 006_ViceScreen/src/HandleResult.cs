namespace ViceScreen;

/// <summary>
/// Reply serialised to the pipe client: ResultCode 0 is success, 1 is failure, with the reason in
/// Message.
/// </summary>
public class HandleResult
{
    public int ResultCode { get; set; }
    public string Message { get; set; }
    public object Data { get; set; }
}
