namespace JaldeBexGuiWpf
{
    /// <summary>
    /// Signature for events raised when files are dropped; the args type carries the dropped files.
    /// </summary>
    public delegate void FilesDroppedHandler(object sender, FilesDroppedEventArgs args);
}
