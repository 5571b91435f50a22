/*
 * Checks that completing a GRN for supplier 999, which the test takes not to exist, fails with the
 * problem's title Not found and a message that starts with that title.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class ProblemDetailsTests
{
    [Fact]
    public async Task AProblemDetailsErrorReachesTheCallerAsFailure()
    {
        await using var api = await ApiFixture.StartAsync();

        var result = await api.Client<GrnApiClient>().CompleteAsync(new GrnUpsertDto { OutletId = await api.OutletIdAsync(), SupplierId = 999 });

        Assert.False(result.IsSuccess);
        Assert.False(result.IsUnavailable);
        Assert.Equal("Not found", result.ErrorTitle);
        Assert.Equal("Not found: Supplier 999 was not found.", result.ErrorMessage);
    }
}
