// Stand-in for the Robotico.Result package, which NuGet does not serve here: only the members
// that the codecs call.
namespace Robotico.Result;

/// <summary>
/// Factories for results.
/// </summary>
public static class Result
{
    public static Result<T> Success<T>(T value) => new(value, null);

    public static Result<T> Failure<T>(Error error) => new(default, error);
}

/// <summary>
/// A value or the error that kept it from being made.
/// </summary>
public sealed class Result<T>
{
    private readonly T? value;
    private readonly Error? error;

    internal Result(T? value, Error? error)
    {
        this.value = value;
        this.error = error;
    }

    public bool IsSuccess(out T? value, out Error? error)
    {
        value = this.value;
        error = this.error;
        return error is null;
    }
}

/// <summary>
/// Why a result failed.
/// </summary>
public sealed record Error(string Message, string Code);
