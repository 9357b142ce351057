/// <summary>
/// How the credentials are given to the server.
/// </summary>
internal enum HashMode
{
    Hashed
}
