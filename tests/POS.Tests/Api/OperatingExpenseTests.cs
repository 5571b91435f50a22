/*
 * Checks that expenses saved for an outlet can be filtered by category and that a deleted one is
 * no longer listed.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class OperatingExpenseTests
{
    [Fact]
    public async Task SavedExpensesAreFilteredAndADeletedOneIsGone()
    {
        await using var api = await ApiFixture.StartAsync();
        var expenses = api.Client<OperatingExpensesApiClient>();
        var outletId = await api.OutletIdAsync();
        var rent = await expenses.SaveAsync(new OperatingExpenseUpsertDto { OutletId = outletId, Category = "Rent", Description = "June rent", Amount = 20000, TaxAmount = 3600 });
        await expenses.SaveAsync(new OperatingExpenseUpsertDto { OutletId = outletId, Category = "Power", Description = "Electricity", Amount = 4000 });

        // This is fetched before the delete below, so the rent is still listed. Its expected total
        // of 20000 + 3600 tax = 23600 shows the summary counts tax.
        var rentOnly = await expenses.GetAsync(new OperatingExpenseFilterDto { Category = "Rent", PageNumber = 1, PageSize = 20 });
        await expenses.DeleteAsync(rent.Data!.Id);

        Assert.Equal(23600, rentOnly.Data!.Summary.TotalAmount);
        Assert.Equal("June rent", rentOnly.Data.Items.Single().Description);
        // Only Power should be left once the rent is deleted.
        Assert.Equal(["Power"], (await expenses.GetAsync(new OperatingExpenseFilterDto { PageNumber = 1, PageSize = 20 })).Data!.Items.Select(e => e.Category));
    }
}
