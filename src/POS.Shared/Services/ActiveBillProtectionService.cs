/*
 * Keeps at most one handler that is asked to protect the active bill for a given reason. Register
 * replaces any earlier handler and returns a disposable that clears it again. With no handler
 * registered, the protect call resolves to true.
 */
namespace POS.Shared.Services;

public sealed class ActiveBillProtectionService
{
    private Func<string, Task<bool>>? _protectActiveBillAsync;

    public IDisposable Register(Func<string, Task<bool>> protectActiveBillAsync)
    {
        _protectActiveBillAsync = protectActiveBillAsync;
        return new Registration(this, protectActiveBillAsync);
    }

    public Task<bool> ProtectActiveBillAsync(string reason)
        => _protectActiveBillAsync?.Invoke(reason) ?? Task.FromResult(true);

    private sealed class Registration : IDisposable
    {
        private readonly ActiveBillProtectionService _owner;
        private readonly Func<string, Task<bool>> _handler;

        public Registration(ActiveBillProtectionService owner, Func<string, Task<bool>> handler)
        {
            _owner = owner;
            _handler = handler;
        }

        public void Dispose()
        {
            // Dispose clears the slot only if this handler is still the one stored, so disposing
            // an older registration after a newer Register leaves the newer handler in place.
            if (ReferenceEquals(_owner._protectActiveBillAsync, _handler))
            {
                _owner._protectActiveBillAsync = null;
            }
        }
    }
}
