/*
 * Holds bUnit tests of the captain app page and the login page, run against an in-process API with
 * one outlet hub address configured. The tests cover pairing by sync code or by a hub link,
 * resetting the pairing, and signing in and out with the hub's user count. They also cover table
 * and takeaway ordering with KOTs, payments, and sign-in falling back to the cloud address when
 * the hub stops answering. Browser local storage is simulated through bUnit's JS interop:
 * StoreSync seeds getItem results, Written reads back setItem calls, and RenderAfterReload replays
 * those writes to act as a page reload.
 */
using System.Net.Http.Json;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Components.Pages;
using POS.Shared.Services;

namespace POS.Tests.Captain;

/// <summary>
/// The base test gets a single configured hub address, the Hub constant, which is what the login
/// card and the server finder discover.
/// </summary>
public class CaptainAppPageTests() : PosPageTest([new("OutletHub:Addresses:0", Hub)])
{
    /// <summary>
    /// The trailing slash matters in three places: DeadHubHandler prefix-matches request URIs
    /// against this string, the stored serverIp must equal it exactly, and it is compared with the
    /// active base address through new Uri(Hub).
    /// </summary>
    private const string Hub = "http://outlet-hub.test:5167/";

    [Fact]
    public async Task Login_hub_card_finds_and_selects_the_hub_and_sign_in_goes_on_through_it()
    {
        var cut = Render<LoginPage>();
        // Waits until the hub probe finishes and the card reports the hub as connected, before
        // checking its outlet and LAN details.
        cut.WaitForAssertion(() => Assert.Contains("Outlet Hub connected", cut.Find(".login-hub-card").TextContent));
        Assert.Contains("Main Outlet | Main Outlet Hub", cut.Find(".login-hub-card").TextContent);
        Assert.Contains("LAN " + Hub, cut.Find(".login-hub-facts").TextContent);

        // The first input is the user name and the second is the password.
        cut.FindAll("input")[0].Change("owner");
        cut.FindAll("input")[1].Change("Owner@123");
        cut.Find(".login-submit-button").Click();

        // Sign-in is expected to go through the hub: the active base address becomes the hub, and
        // the hub counts one connected user.
        cut.WaitForAssertion(() => Assert.EndsWith("/dashboard", Service<NavigationManager>().Uri));
        var connectivity = Service<IOutletConnectivityService>();
        Assert.Equal(new Uri(Hub), connectivity.GetActiveApiBaseAddress());
        Assert.Equal(1, (await connectivity.GetHubStatusAsync())!.ConnectedUsers);
    }

    [Fact]
    public void Sync_by_code_with_the_hub_found_from_the_setting_survives_a_reload()
    {
        var cut = RenderPage();
        // Opening the server panel and picking the first listed server selects the hub found from
        // configuration. The finder modal has to close before the sync code is checked.
        cut.Find(".captain-server-panel button").Click();
        cut.WaitForElement(".captain-server-list button").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".captain-finder-modal")));
        // Typed in lower case, and expected to be stored upper-cased as MAIN2468.
        cut.Find(".captain-sync-card input").Change("main2468");
        Button(cut, "Check sync code").Click();

        cut.WaitForElement(".captain-login-card");
        Assert.Equal("MAIN2468", Written()["galdano.captain.syncCode"]);
        Assert.Equal(Hub, Written()["galdano.captain.serverIp"]);
        // Reaching the login card again after the stored values are replayed shows that the
        // pairing survives a reload.
        Assert.NotNull(RenderAfterReload().WaitForElement(".captain-login-card"));
    }

    [Fact]
    public async Task Sync_by_a_pasted_hub_link_survives_a_reload()
    {
        var cut = RenderPage();
        Button(cut, "Scan Outlet Hub QR").Click();
        // PairingLinkAsync asks the hub for a pairing session issued to the captain app code, and
        // its link is pasted into the QR modal.
        cut.WaitForElement(".captain-qr-modal input").Change(await PairingLinkAsync("CAPTAIN"));
        Button(cut, "Verify & pair").Click();

        cut.WaitForElement(".captain-login-card");
        // The paired flag is written as bool.TrueString, that is "True", and the outlet id is
        // taken from the pairing.
        Assert.Equal(bool.TrueString, Written()["galdano.captain.hubPaired"]);
        Assert.Equal("1", Written()["galdano.captain.outletId"]);
        Assert.NotNull(RenderAfterReload().WaitForElement(".captain-login-card"));
    }

    [Fact]
    public async Task A_link_for_another_app_is_refused()
    {
        var cut = RenderPage();
        Button(cut, "Scan Outlet Hub QR").Click();
        // A pairing link issued to the print bridge app code must be refused with an error, and no
        // login card may appear.
        cut.WaitForElement(".captain-qr-modal input").Change(await PairingLinkAsync(SubscriptionAppCodes.PrintBridge));
        Button(cut, "Verify & pair").Click();

        cut.WaitForAssertion(() => Assert.Contains("created for another GaldaNo app", cut.Find(".captain-qr-error").TextContent));
        Assert.Empty(cut.FindAll(".captain-login-card"));
    }

    [Fact]
    public void A_short_sync_code_is_refused()
    {
        var cut = RenderPage();
        // "AB" is rejected by the length check before any server is looked for, so the finder
        // modal never opens.
        cut.Find(".captain-sync-card input").Change("AB");
        Button(cut, "Check sync code").Click();

        Assert.Contains(Service<ISnackbar>().ShownSnackbars, s => s.Message == "Enter a valid outlet sync code.");
        Assert.Empty(cut.FindAll(".captain-finder-modal"));
    }

    [Fact]
    public void With_no_server_chosen_the_finder_opens_and_a_typed_hub_address_is_chosen()
    {
        var cut = RenderPage();
        // With no server stored, checking a valid code shows a snackbar and opens the finder. A
        // host:port typed without a scheme is then verified and chosen, after which the same check
        // succeeds.
        cut.Find(".captain-sync-card input").Change("MAIN2468");
        Button(cut, "Check sync code").Click();

        Assert.Contains(Service<ISnackbar>().ShownSnackbars, s => s.Message == "Select the outlet WiFi POS server first.");
        cut.WaitForElement(".captain-manual-hub input").Change("outlet-hub.test:5167");
        Button(cut, "Verify & connect").Click();
        cut.WaitForAssertion(() => Assert.Contains("outlet-hub.test:5167", cut.Find(".captain-server-panel").TextContent));
        Button(cut, "Check sync code").Click();
        cut.WaitForElement(".captain-login-card");
    }

    [Fact]
    public void Reset_sync_forgets_the_outlet()
    {
        StoreSync();
        var cut = RenderPage();
        // The button is looked up only inside the login card.
        Button(cut.WaitForElement(".captain-login-card"), "Reset sync").Click();

        cut.WaitForElement(".captain-sync-card");
        // Collects the key, the first argument, from each removeItem call.
        var removed = JSInterop.Invocations["localStorage.removeItem"].Select(i => i.Arguments[0]).ToList();
        Assert.Contains("galdano.captain.syncCode", removed);
        Assert.Contains("galdano.captain.outletId", removed);
    }

    [Fact]
    public async Task Captain_signs_in_and_out_and_the_hub_knows_the_user()
    {
        StoreSync();
        var cut = RenderPage();
        cut.WaitForElement(".captain-login-card input").Change("owner");
        cut.FindAll(".captain-login-card input")[1].Change("Owner@123");
        Button(cut, "Sign in").Click();

        // A null message skips the snackbar check, so this only waits for the loader and the login
        // card to go away.
        Settled(cut, null);
        Assert.Contains("Demo Owner", cut.Find(".captain-user-chip").TextContent);
        Assert.Equal(1, (await Service<IOutletConnectivityService>().GetHubStatusAsync())!.ConnectedUsers);
        cut.Find(".captain-menu-toggle").Click();
        Button(cut, "Logout").Click();
        cut.WaitForElement(".captain-login-card");
        // Logging out is expected to drop the hub's connected-user count from 1 back to 0.
        Assert.Equal(0, (await Service<IOutletConnectivityService>().GetHubStatusAsync())!.ConnectedUsers);
    }

    [Fact]
    public async Task A_saved_sign_in_of_a_user_of_another_outlet_is_refused()
    {
        // The owner creates a staff user bound only to a new outlet. Signing in as that user makes
        // it the saved session, while StoreSync pins the app to outlet 1, so the page must stay on
        // the login card.
        await SignInAsync();
        var admin = Service<OwnerAdminApiClient>();
        var outlet = (await admin.SaveOutletAsync(new OutletUpsertDto { Code = "CITY", Name = "City Outlet", IsActive = true })).Data!;
        var role = (await admin.SaveRoleAsync(new RoleUpsertDto { Code = "CAPTAIN", Name = "Captain", IsActive = true })).Data!;
        await admin.SaveStaffUserAsync(new StaffUserUpsertDto { FullName = "Ravi", RoleId = role.Id, PhoneNumber = "9000011111", OutletIds = [outlet.Id] });
        await SignInAsync("9000011111", "1111");
        StoreSync();

        var cut = RenderPage();

        cut.WaitForElement(".captain-login-card");
        Assert.Empty(cut.FindAll(".captain-app"));
    }

    [Fact]
    public async Task Tables_by_section_and_status_take_a_table_order_and_send_its_KOT()
    {
        await SeedMenuAndTablesAsync();
        var cut = RenderSignedInPage();
        // SeedMenuAndTablesAsync puts T1 and T2 in Hall and P1 in Patio, so Hall and Patio are the
        // two section titles.
        Assert.Equal(["Hall", "Patio"], cut.FindAll(".captain-section-title").Select(e => e.TextContent));
        Button(cut, "Patio").Click();
        Assert.Equal(["P1"], TableCodes(cut));
        Button(cut, "All areas").Click();

        cut.FindAll(".captain-table-card").First(t => t.TextContent.Contains("T1")).Click();
        cut.WaitForElement(".captain-search input").Change("tea");
        Assert.Equal(["Masala Tea"], cut.FindAll(".captain-products strong").Select(e => e.TextContent));
        Button(cut, "Masala Tea").Click();
        Button(cut, "Masala Tea").Click();
        cut.Find(".captain-search input").Change("");
        Button(cut, "Mains").Click();
        Assert.Equal(["Paneer Tikka", "Veg Biryani"], cut.FindAll(".captain-products strong").Select(e => e.TextContent));
        Button(cut, "Paneer Tikka").Click();
        Button(cut, "Cart").Click();
        // Masala Tea was added twice, and its third button raises it to 3. Paneer Tikka had 1, and
        // its second button leaves no line for it, which is why only one cart line remains.
        CartLine(cut, "Masala Tea").QuerySelectorAll("button")[2].Click();
        CartLine(cut, "Paneer Tikka").QuerySelectorAll("button")[1].Click();
        Assert.Equal("3", CartLine(cut, "Masala Tea").QuerySelector("b")!.TextContent);
        Assert.Single(cut.FindAll(".captain-cart-lines article"));
        Button(cut, "Send KOT").Click();

        Settled(cut, "KOT sent for table T1.");
        Button(cut, "Tables").Click();
        Button(cut, "Running").Click();
        Assert.Equal(["T1"], TableCodes(cut));
        // The running card shows 3 × 30 = ₹90.00 for the tea.
        Assert.Contains("₹90.00", cut.Find(".captain-table-card.running").TextContent);
    }

    [Fact]
    public async Task A_new_takeaway_is_parked_with_its_KOT_token_and_reopened_from_the_running_drafts()
    {
        await SeedMenuAndTablesAsync();
        var cut = RenderSignedInPage();
        Button(cut, "+ Takeaway").Click();
        cut.WaitForElement(".captain-products");
        Button(cut, "Veg Biryani").Click();
        Button(cut, "Cart").Click();
        Button(cut, "Send KOT").Click();

        Settled(cut, "Takeaway KOT sent and synced with POS.");
        // The takeaway KOT is parked as a draft for outlet 1 and gets the first token, KOT-0001.
        var draft = Assert.Single((await Service<ParkedBillsApiClient>().GetAllAsync(1)).Data!);
        Assert.Equal("KOT-0001", draft.Token);
        Button(cut, "Tables").Click();
        Button(cut, "+ Takeaway").Click();
        cut.WaitForElement(".captain-products");
        Button(cut, "Tables").Click();
        // Opening the counter card is expected to reopen the parked takeaway with its Veg Biryani
        // in the cart.
        cut.WaitForElement(".captain-counter-card").Click();
        cut.WaitForElement(".captain-products");
        Button(cut, "Cart").Click();
        Assert.Contains("Veg Biryani", cut.Find(".captain-cart-lines").TextContent);
    }

    [Fact]
    public async Task Paying_by_UPI_shows_the_QR_creates_the_invoice_and_clears_the_cart()
    {
        await SeedMenuAndTablesAsync();
        var cut = RenderSignedInPage();
        cut.FindAll(".captain-table-card").First(t => t.TextContent.Contains("T2")).Click();
        cut.WaitForElement(".captain-products");
        Button(cut, "Cold Coffee").Click();
        Button(cut, "Cart").Click();
        Button(cut, "UPI").Click();

        // The UPI QR is rendered as an inline base64 SVG data URI.
        Assert.StartsWith("data:image/svg+xml;base64,", cut.Find(".captain-payment-modal img").GetAttribute("src"));
        Button(cut, "Confirm payment").Click();
        Settled(cut, "Payment collected and bill saved.");
        // After payment the cart tab badge reads 0, and the single invoice is for the 90 Cold
        // Coffee.
        Assert.Equal("0", cut.Find(".captain-tabs b").TextContent);
        Assert.Equal(90m, Assert.Single((await Service<InvoicesApiClient>().GetAllAsync()).Data!).GrandTotal);
    }

    [Fact]
    public async Task Paying_a_running_table_and_a_parked_takeaway_ends_both()
    {
        await SeedMenuAndTablesAsync();
        var cut = RenderSignedInPage();
        cut.FindAll(".captain-table-card").First(t => t.TextContent.Contains("T1")).Click();
        // Pays the T1 order by card, then opens a takeaway and pays it by UPI. The takeaway first
        // passes through the parked drafts as a KOT.
        SendKotAndPay(cut, "Masala Tea", "KOT sent for table T1.", "Card");
        Settled(cut, "Payment collected and bill saved.");
        Button(cut, "+ Takeaway").Click();
        SendKotAndPay(cut, "Veg Biryani", "Takeaway KOT sent and synced with POS.", "UPI");

        Settled(cut, null);
        Assert.Empty(cut.FindAll(".captain-counter-card"));
        Button(cut, "Running").Click();
        cut.WaitForAssertion(() => Assert.Empty(TableCodes(cut)));
        // Both orders are ended: no counter card, no running table, no parked draft, and two
        // invoices in total.
        Assert.Empty((await Service<ParkedBillsApiClient>().GetAllAsync(1)).Data!);
        Assert.Equal(2, (await Service<InvoicesApiClient>().GetAllAsync()).Data!.Count);
    }

    [Fact]
    public void A_hub_that_stopped_answering_leaves_sign_in_to_the_cloud_address()
    {
        // The handler is added to the named "POS.Api" client. It passes everything through at
        // first, so the first probe still finds the hub.
        var hubDown = new DeadHubHandler();
        Services.AddHttpClient("POS.Api").AddHttpMessageHandler(() => hubDown);
        var cut = Render<LoginPage>();
        cut.WaitForAssertion(() => Assert.Contains("Outlet Hub connected", cut.Find(".login-hub-card").TextContent));

        // From here on, requests to the hub throw, so "Find again" must report the hub as missing.
        hubDown.Down = true;
        cut.FindAll("button").First(b => b.TextContent.Trim() == "Find again").Click();
        cut.WaitForAssertion(() => Assert.Contains("Hub not found on this network", cut.Find(".login-hub-card").TextContent));
        cut.FindAll("input")[0].Change("owner");
        cut.FindAll("input")[1].Change("Owner@123");
        cut.Find(".login-submit-button").Click();

        cut.WaitForAssertion(() => Assert.EndsWith("/dashboard", Service<NavigationManager>().Uri));
        // Sign-in then goes to the in-process API's own base address instead of the hub.
        Assert.Equal(Api.Server.BaseAddress, Service<IOutletConnectivityService>().GetActiveApiBaseAddress());
    }

    /// <summary>
    /// Throws only for requests whose URI starts with Hub, and only while Down is set. All other
    /// requests, including those to the cloud API, pass through unchanged.
    /// </summary>
    private sealed class DeadHubHandler : DelegatingHandler
    {
        public bool Down { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Down && request.RequestUri!.AbsoluteUri.StartsWith(Hub)
                ? throw new HttpRequestException("The hub stopped answering.")
                : base.SendAsync(request, cancellationToken);
    }

    /// <summary>
    /// Waits until the given snackbar message has been shown, the inline loader is gone and the
    /// login card is gone. Passing null skips the message check, and the message doubles as the
    /// failure text.
    /// </summary>
    private void Settled(IRenderedComponent<CaptainAppPage> cut, string? message) => cut.WaitForAssertion(() =>
    {
        Assert.True(message is null || Service<ISnackbar>().ShownSnackbars.Any(s => s.Message == message), message);
        Assert.Empty(cut.FindAll(".captain-inline-loader"));
        Assert.Empty(cut.FindAll(".captain-login-card"));
    });

    /// <summary>
    /// Needs a table or takeaway order already open. It adds one item, sends its KOT, waits for the
    /// KOT snackbar, then picks the payment method and confirms.
    /// </summary>
    private void SendKotAndPay(IRenderedComponent<CaptainAppPage> cut, string item, string kotSent, string paymentMethod)
    {
        cut.WaitForElement(".captain-products");
        Button(cut, item).Click();
        Button(cut, "Cart").Click();
        Button(cut, "Send KOT").Click();
        Settled(cut, kotSent);
        Button(cut, paymentMethod).Click();
        Button(cut, "Confirm payment").Click();
    }

    /// <summary>
    /// Renders the providers before the page, every time a page is first rendered in a test.
    /// </summary>
    private IRenderedComponent<CaptainAppPage> RenderPage()
    {
        RenderProviders();
        return Render<CaptainAppPage>();
    }

    /// <summary>
    /// Registers each last-written local storage value as the getItem result for its key, then
    /// renders a fresh page. The page then starts from what the previous one saved.
    /// </summary>
    private IRenderedComponent<CaptainAppPage> RenderAfterReload()
    {
        foreach (var (key, value) in Written())
        {
            JSInterop.Setup<string?>("localStorage.getItem", key).SetResult(value);
        }

        return Render<CaptainAppPage>();
    }

    /// <summary>
    /// Starts paired to outlet 1 and waits for the table grid, which shows the stored sync and the
    /// session are in place.
    /// </summary>
    private IRenderedComponent<CaptainAppPage> RenderSignedInPage()
    {
        StoreSync();
        var cut = RenderPage();
        cut.WaitForElement(".captain-table-grid");
        return cut;
    }

    /// <summary>
    /// Must run before the page renders: it seeds getItem results for the captain keys with the
    /// sync code, hub address, outlet 1, tenant 1 and outlet name.
    /// </summary>
    private void StoreSync()
    {
        foreach (var (key, value) in new[] { ("syncCode", "MAIN2468"), ("serverIp", Hub), ("outletId", "1"), ("clientTenantId", "1"), ("outletName", "Main Outlet") })
        {
            JSInterop.Setup<string?>("localStorage.getItem", "galdano.captain." + key).SetResult(value);
        }
    }

    /// <summary>
    /// Groups the setItem calls by key and keeps the last value of each, so a key written more than
    /// once reports its final value.
    /// </summary>
    private Dictionary<string, string> Written() => JSInterop.Invocations["localStorage.setItem"]
        .GroupBy(i => (string)i.Arguments[0]!).ToDictionary(g => g.Key, g => (string)g.Last().Arguments[1]!);

    /// <summary>
    /// Posts with no body to the hub address's pairing-session endpoint through the API test
    /// client, and returns the pairing URI from the response.
    /// </summary>
    private async Task<string> PairingLinkAsync(string appCode)
    {
        var response = await Api.CreateClient().PostAsync($"{Hub}api/outlet-hub/pairing-sessions?appCode={appCode}", null);
        return (await response.Content.ReadFromJsonAsync<OutletHubPairingSessionDto>())!.PairingUri;
    }

    /// <summary>
    /// Signs in and seeds four untracked products over two categories, at 30, 90, 220 and 180. It
    /// then adds tables T1 and T2 in Hall and P1 in Patio, all in outlet 1.
    /// </summary>
    private async Task SeedMenuAndTablesAsync()
    {
        await SignInAsync();
        var categories = Service<CategoriesApiClient>();
        var drinks = await categories.SaveAndReturnAsync(new CategoryUpsertDto { Name = "Drinks" });
        var mains = await categories.SaveAndReturnAsync(new CategoryUpsertDto { Name = "Mains" });
        foreach (var (name, category, price) in new[] { ("Masala Tea", drinks, 30m), ("Cold Coffee", drinks, 90m), ("Paneer Tikka", mains, 220m), ("Veg Biryani", mains, 180m) })
        {
            await Service<ProductsApiClient>().SaveAndReturnAsync(new ProductUpsertDto { Name = name, CategoryId = category.Id, SellingPrice = price, TrackStock = false });
        }

        foreach (var (code, section) in new[] { ("T1", "Hall"), ("T2", "Hall"), ("P1", "Patio") })
        {
            await Service<OwnerAdminApiClient>().SaveTableAsync(new DiningTableUpsertDto { OutletId = 1, Code = code, Section = section });
        }
    }

    /// <summary>
    /// Find throws while the shell is missing and First throws while no button matches, so both
    /// failures are retried until the wait times out.
    /// </summary>
    private static IElement Button(IRenderedComponent<CaptainAppPage> cut, string text)
    {
        IElement? button = null;
        cut.WaitForAssertion(() => button = Button(cut.Find(".captain-shell"), text)); // a tab or filter switch renders after the click returns
        return button!;
    }

    /// <summary>
    /// A button matches when its whole trimmed text equals the label, or when its first span or
    /// strong child does. The second rule covers buttons that show more text than their label.
    /// </summary>
    private static IElement Button(IElement scope, string text) =>
        scope.QuerySelectorAll("button").First(b => b.TextContent.Trim() == text || b.QuerySelector("span,strong")?.TextContent.Trim() == text);

    /// <summary>
    /// Takes the first cart line whose text contains the product name.
    /// </summary>
    private static IElement CartLine(IRenderedComponent<CaptainAppPage> cut, string name) =>
        cut.FindAll(".captain-cart-lines article").First(a => a.TextContent.Contains(name));

    /// <summary>
    /// Returns the codes on the table cards now shown, in page order.
    /// </summary>
    private static List<string> TableCodes(IRenderedComponent<CaptainAppPage> cut) => cut.FindAll(".captain-table-card strong").Select(e => e.TextContent).ToList();
}
