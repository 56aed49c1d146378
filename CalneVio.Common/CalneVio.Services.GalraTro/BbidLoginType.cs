namespace CalneVio.Services.GalraTro
{
    /// <summary>How the sign-in page is reached: OAuth (the default) or OpenID.</summary>
    public enum BbidLoginType
    {
        LT_OAUTH,
        LT_OPENID
    }
}
