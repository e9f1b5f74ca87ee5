namespace PelteMex.Prediction
{
    /// <summary>
    /// Quickly accepts (true) or rejects (false) a candidate word, given in lower case.
    /// </summary>
    public delegate bool SimpleValidationDelegate(string lowerWord);
}
