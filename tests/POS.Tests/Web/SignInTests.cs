using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Web;

public class SignInTests : PosPageTest
{
    private const string StaffPhone = "9000012345";
    private const string StaffPin = "2345";
    private string Uri => Service<NavigationManager>().Uri;

    private async Task CreateStaffUserAsync(string permission)
    {
        await SignInAsync();
        var admin = Service<OwnerAdminApiClient>();
        var role = await admin.SaveRoleAsync(new RoleUpsertDto { Code = "STAFF", Name = "Staff", PermissionCodes = [permission] });
        var staff = await admin.SaveStaffUserAsync(new StaffUserUpsertDto { FullName = "Asha", RoleId = role.Data!.Id, PhoneNumber = StaffPhone });
        Assert.True(staff.IsSuccess, staff.ErrorMessage);
        await Service<IClientAuthService>().LogoutAsync();
    }

    private IRenderedComponent<LoginPage> RenderLogin(string userName, string secret, string returnUrl = "%2Fproducts%3Fsearch%3Dtea")
    {
        Service<NavigationManager>().NavigateTo("/login?ReturnUrl=" + returnUrl);
        var page = Render<LoginPage>();
        page.FindAll("input")[0].Change(userName);
        page.FindAll("input")[1].Change(secret);
        return page;
    }

    private static void Click(IRenderedComponent<IComponent> host, string text)
        => host.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

    [Fact]
    public void Password_sign_in_lands_on_the_return_address()
    {
        var page = RenderLogin(OwnerUserName, OwnerPassword);

        Click(page, "Sign In");

        page.WaitForAssertion(() => Assert.EndsWith("/products?search=tea", Uri));
    }

    [Fact]
    public void A_return_address_that_a_browser_reads_as_another_host_lands_on_the_dashboard()
    {
        var page = RenderLogin(OwnerUserName, OwnerPassword, "%2F%5Cevil.example%2Fpay");

        Click(page, "Sign In");

        page.WaitForAssertion(() => Assert.EndsWith("/dashboard", Uri));
    }

    [Fact]
    public void Wrong_password_shows_the_warning_and_stays_on_login()
    {
        var snackbar = Render<MudSnackbarProvider>();
        var page = RenderLogin(OwnerUserName, "wrong");

        Click(page, "Sign In");

        snackbar.WaitForAssertion(() => Assert.Contains("Invalid user name or password.", snackbar.Markup));
        Assert.Contains("/login?", Uri);
    }

    [Fact]
    public async Task Staff_signs_in_with_the_pin_dialled_on_the_quick_pin_pad()
    {
        await CreateStaffUserAsync("pos.open");
        var dialogs = RenderProviders();
        var page = RenderLogin(StaffPhone, string.Empty);

        Click(page, "Quick PIN");
        Click(page, "PIN");
        foreach (var digit in StaffPin)
        {
            Click(dialogs, digit.ToString());
        }
        Click(dialogs, "Use PIN");
        Click(page, "Quick Sign In");

        page.WaitForAssertion(() => Assert.EndsWith("/products?search=tea", Uri));
        Assert.Equal("Asha", (await Service<IClientAuthService>().GetCurrentUserAsync())!.DisplayName);
    }

    [Theory]
    [InlineData("pos.open", "/billing")]
    [InlineData("reports.view", "/dashboard")]
    public async Task Pos_entry_sends_staff_to_the_pos_only_with_pos_open(string permission, string expected)
    {
        await CreateStaffUserAsync(permission);
        await SignInAsync(StaffPhone, StaffPin);
        Service<NavigationManager>().NavigateTo("/pos");

        var page = Render<PosEntryPage>();

        page.WaitForAssertion(() => Assert.EndsWith(expected, Uri));
    }

    [Fact]
    public async Task The_hosts_HttpClient_sends_the_session_so_the_retail_trace_needs_sign_in()
    {
        await SignInAsync();
        var category = await Service<CategoriesApiClient>().SaveAndReturnAsync(new CategoryUpsertDto { Name = "Pharmacy" });
        await Service<ProductsApiClient>().SaveAndReturnAsync(new ProductUpsertDto { Name = "Cough Syrup", CategoryId = category.Id, SellingPrice = 90, TrackingMode = "Batch" });
        var trace = Service<RetailInventoryApiClient>();

        Assert.Equal("Cough Syrup", Assert.Single((await trace.TraceAsync("cough")).Data!).ProductName);
        await Service<IClientAuthService>().LogoutAsync();
        Assert.False((await trace.TraceAsync("cough")).IsSuccess);
    }
}
