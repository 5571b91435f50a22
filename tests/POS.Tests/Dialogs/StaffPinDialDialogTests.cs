/*
 * Opens the PIN dial with "12" already set, presses 7, 0 and Use PIN, and expects the digits
 * appended in order, giving "1270".
 */
using Bunit;
using MudBlazor;
using POS.Shared.Components.Dialogs;

namespace POS.Tests.Dialogs;

public class StaffPinDialDialogTests : PosPageTest
{
    [Fact]
    public async Task Dialled_digits_come_back_as_the_pin()
    {
        var provider = RenderProviders();
        var dialog = await provider.InvokeAsync(() => Service<IDialogService>().ShowAsync<StaffPinDialDialog>("Quick PIN",
            new DialogParameters<StaffPinDialDialog> { { d => d.Pin, "12" } }));

        provider.FindAll("button").First(b => b.TextContent.Trim() == "7").Click();
        provider.FindAll("button").First(b => b.TextContent.Trim() == "0").Click();
        provider.FindAll("button").First(b => b.TextContent.Trim() == "Use PIN").Click();

        var result = await dialog.Result;
        Assert.Equal("1270", result!.Data);
    }
}
