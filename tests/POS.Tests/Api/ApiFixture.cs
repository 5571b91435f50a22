/*
 * Starts the POS API app in memory for each fixture and gives tests typed clients bound to it.
 * StartAsync builds the fixture, which starts the host, then signs the owner in. Client<T> makes
 * clients that reach the host through the in-memory IHttpClientFactory and send the owner's token
 * unless another TokenAuth is given. Each fixture builds its own host, and Program.cs registers a
 * new PosStore for each built app, so tests share no data.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using POS.Shared.Dtos;
using POS.Shared.Services;
using PosApi;

namespace POS.Tests.Api;

/// <summary>The POS API stand-in started in process, with the owner signed in through the project's own AuthApiClient.</summary>
public sealed class ApiFixture : IAsyncDisposable
{
    public const string PlatformUser = "platform";
    public const string PlatformPassword = "Platform@123";

    /// <summary>
    /// PosStore only picks the PosApi assembly whose app the factory runs. The Seed settings set
    /// the seeded owner and platform logins, and StartAsync signs in with the same owner pair.
    /// </summary>
    private readonly WebApplicationFactory<PosStore> _factory = new WebApplicationFactory<PosStore>().WithWebHostBuilder(host => host
        .UseSetting("Seed:UserName", "owner").UseSetting("Seed:Password", "Owner@123")
        .UseSetting("Seed:SuperAdminUserName", PlatformUser).UseSetting("Seed:SuperAdminPassword", PlatformPassword));

    /// <summary>
    /// Reading Server starts the host. Its handler carries requests in memory to the app, with no
    /// network socket.
    /// </summary>
    private ApiFixture() => Http = new PosApiClients(_factory.Server.CreateHandler(), _factory.Server.BaseAddress);

    public IHttpClientFactory Http { get; }

    /// <summary>
    /// This is null until StartAsync sets it. The constructor is private, so fixtures come only
    /// from StartAsync.
    /// </summary>
    public TokenAuth Owner { get; private set; } = null!;

    public static async Task<ApiFixture> StartAsync()
    {
        var api = new ApiFixture();
        api.Owner = await api.SignInAsync("owner", "Owner@123");
        return api;
    }

    public async Task<TokenAuth> SignInAsync(string userName, string password)
    {
        var auth = new TokenAuth(new AuthApiClient(Http));
        var login = await auth.LoginAsync(new LoginRequestDto { UserName = userName, Password = password });
        Assert.True(login.IsSuccess, login.Message);
        return auth;
    }

    /// <summary>
    /// T needs a public constructor that takes the client factory and an auth service, or Activator
    /// throws. With no auth given, the client acts as the owner.
    /// </summary>
    public T Client<T>(IClientAuthService? auth = null) => (T)Activator.CreateInstance(typeof(T), Http, auth ?? Owner)!;

    public async Task<int> OutletIdAsync() => (await Client<OwnerAdminApiClient>().GetOutletsAsync()).Data!.First().Id;

    /// <summary>
    /// A General category is saved first. The configure action runs after the defaults are set, so
    /// it can override them or add stock. A failed save fails the test.
    /// </summary>
    public async Task<ProductDto> AddProductAsync(string name, decimal price, Action<ProductUpsertDto>? configure = null)
    {
        var category = await Client<CategoriesApiClient>().SaveAndReturnAsync(new CategoryUpsertDto { Name = "General", IsActive = true });
        var product = new ProductUpsertDto { Name = name, CategoryId = category.Id, SellingPrice = price, IsActive = true };
        configure?.Invoke(product);
        var saved = await Client<ProductsApiClient>().SaveAndReturnAsync(product);
        Assert.True(saved.IsSuccess, saved.ErrorMessage);
        return saved.Data!;
    }

    public ValueTask DisposeAsync() => _factory.DisposeAsync();

    private sealed class PosApiClients(HttpMessageHandler handler, Uri baseAddress) : IHttpClientFactory
    {
        /// <summary>
        /// Only the name POS.Api is served. Setting disposeHandler to false keeps the shared
        /// in-memory handler alive when a client is disposed.
        /// </summary>
        public HttpClient CreateClient(string name)
            => name == "POS.Api" ? new HttpClient(handler, disposeHandler: false) { BaseAddress = baseAddress } : throw new ArgumentException($"No HttpClient named {name}.");
    }
}

/// <summary>Holds the session token of one sign-in.</summary>
public sealed class TokenAuth(AuthApiClient auth) : IClientAuthService
{
    private LoginResultDto? _login;

    public async Task<LoginResultDto> LoginAsync(LoginRequestDto request)
    {
        var result = await auth.LoginAsync(request);
        // With no Data, the error text is kept in a new result so SignInAsync can show it; a null
        // message becomes empty.
        _login = result.Data ?? new LoginResultDto { Message = result.ErrorMessage ?? string.Empty };
        return _login;
    }

    public Task<AuthUserDto?> GetCurrentUserAsync() => Task.FromResult(_login?.User);

    public Task<string?> GetSessionTokenAsync() => Task.FromResult(_login?.Token);

    public async Task LogoutAsync()
    {
        await auth.LogoutAsync(_login?.Token);
        _login = null;
    }
}
