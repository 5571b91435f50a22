/*
 * Carries one call's outcome in three forms: Success sets IsSuccess and Data, Unavailable sets
 * IsUnavailable, and Failure sets neither flag. IsSuccess is false in both error forms, so
 * IsUnavailable is what tells them apart.
 */
namespace POS.Shared.Services;

public sealed class ApiResult<T>
{
    public bool IsSuccess { get; init; }
    public bool IsUnavailable { get; init; }
    public string? ErrorTitle { get; init; }
    public string? ErrorMessage { get; init; }
    public T? Data { get; init; }

    public static ApiResult<T> Success(T data) => new() { IsSuccess = true, Data = data };

    public static ApiResult<T> Unavailable(string message, string? title = null)
        => new() { IsUnavailable = true, ErrorTitle = title, ErrorMessage = FormatMessage(title, message) };

    public static ApiResult<T> Failure(string message, string? title = null)
        => new() { ErrorTitle = title, ErrorMessage = FormatMessage(title, message) };

    /// <summary>
    /// With title "Login" and message "Timed out" the result is "Login: Timed out"; a blank title,
    /// or one equal to the message ignoring case, yields the message alone.
    /// </summary>
    private static string FormatMessage(string? title, string message)
        => !string.IsNullOrWhiteSpace(title) && !string.Equals(title, message, StringComparison.OrdinalIgnoreCase)
            ? $"{title}: {message}"
            : message;
}
