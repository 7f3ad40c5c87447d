namespace Oblatix.ManicTime.Shared.Mediator;

/// <summary>
/// A request that a handler answers with a <typeparamref name="TResponse"/>.
/// </summary>
public interface IRequest<TResponse>;

public interface IRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
{
    Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// The response of a request that answers nothing.
/// </summary>
public readonly record struct Unit
{
    public static readonly Unit Value = new();
}
