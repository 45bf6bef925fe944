/*
 * Immutable outcome: a success flag and a typed value, both fixed at construction.
 */
namespace privoLio.AIIntegration.Service
{
    public class RemoteApiResult<T>
    {
        public bool Success { get; }

        public T Value { get; }

        public RemoteApiResult(bool success, T value)
        {
            Success = success;
            Value = value;
        }
    }
}
