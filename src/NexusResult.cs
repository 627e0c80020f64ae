using Robotico.Result;

namespace Lorrovex.Nexus.Abstractions;

/// <summary>
/// Builds the failed results that the codecs return.
/// </summary>
public static class NexusResult
{
    /// <summary>
    /// Passes on a failure that came from another result.
    /// </summary>
    public static Result<T> Fail<T>(Error error) => Result.Failure<T>(error);

    /// <summary>
    /// A new failure; the message is kept as given.
    /// </summary>
    public static Result<T> Fail<T>(string message, string code) => Result.Failure<T>(new Error(message, code));
}
