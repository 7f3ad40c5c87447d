namespace Oblatix.ManicTime.Shared;

/// <summary>
/// What a request names does not exist.
/// </summary>
public class NotFoundException(string message) : Exception(message);

/// <summary>
/// A request that cannot be carried out as asked.
/// </summary>
public class OperationValidationException(string message) : Exception(message);
