namespace CalneVio.Services.GalraTro
{
    /// <summary>A sign-in in progress: the page to show and the URL the page returns to.</summary>
    public interface IGalraTroLoginSession
    {
        BbidLoginType LoginType { get; }
        string LoginUrl { get; }
        string ReturnUrl { get; }
        string LoginPostData { get; }
        string LoginHeader { get; }
        string AppIdToken { get; }
        int LoginSessionToken { get; }
    }
}
