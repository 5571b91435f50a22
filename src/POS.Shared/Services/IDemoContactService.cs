/*
 * Sends a demo contact request, and cancellation defaults to none.
 */
namespace POS.Shared.Services;

public interface IDemoContactService
{
    Task<DemoContactResult> SendAsync(DemoContactRequest request, CancellationToken cancellationToken = default);
}
