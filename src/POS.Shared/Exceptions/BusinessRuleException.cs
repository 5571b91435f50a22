namespace POS.Shared.Exceptions;

/// <summary>
/// Thrown when a business rule is violated.
/// </summary>
public class BusinessRuleException : Exception
{
    public string? Title { get; }

    /// <summary>
    /// Title is optional and stays null when not passed; the message goes to Exception.Message.
    /// </summary>
    public BusinessRuleException(string message, string? title = null) : base(message)
    {
        Title = title;
    }
}
