namespace go_nfc_bt.Interface
{
    /// <summary>
    /// Platform base address that relative links in the bundled HTML pages resolve against
    /// (the head's asset folder). Obtained through DependencyService.
    /// </summary>
    public interface IFileBaseUrl
    {
        string Get();
    }
}
