namespace EvernoteLib
{
    /// <summary>
    /// Get Authentication Token
    /// 
    /// </summary>
    /// <returns>
    /// not null :  Token
    /// null :      Not Authenticated
    /// </returns>
    public delegate string GetAuthTokenFunc();

}
