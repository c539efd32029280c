namespace jp.co.belnoria.ws.controller
{
    /// <summary>An action that writes a file to download; FileName is that file's path.</summary>
    public interface IExportAction
    {
        string FileName { get; }
    }
}
