namespace Brevity
{
    /// <summary>
    /// The test a Custom filter rule runs on a token; true passes.
    /// </summary>
    public delegate bool CheckStatus(Token token);
}
