/*
 * Turns the menu URL parameter into a QR code image and a title, and lets the user copy the URL or
 * close the dialog. The QR image is rebuilt as a base64 SVG data URL each time it is read, and the
 * title uses the "table" query value when the URL is absolute.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using QRCoder;

namespace POS.Shared.Components.Dialogs
{
    public partial class OutletQrCodeDialog : ComponentBase
    {
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

        [Parameter] public string MenuUrl { get; set; } = string.Empty;

        private string QrImageUrl => BuildQrDataUrl(MenuUrl);

        /// <summary>
        /// Exposes _qrSize to the markup as a CSS custom property, 240px by default.
        /// </summary>
        private string QrPreviewStyle => $"--qr-size:{_qrSize}px";

        private string QrTitle
        {
            get
            {
                var table = ExtractTableCode();
                // A query of "?outlet=3&table=A%201" gives "Table A 1 QR"; relative URLs or ones
                // without table give "Outlet QR".
                return string.IsNullOrEmpty(table) ? "Outlet QR" : $"Table {table} QR";
            }
        }

        private string ExtractTableCode()
        {
            if (!Uri.TryCreate(MenuUrl, UriKind.Absolute, out var uri))
                return string.Empty;

            var table = uri.Query.TrimStart('?')
                .Split('&', StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(item => item.StartsWith("table=", StringComparison.OrdinalIgnoreCase));

            // The first matching pair wins; its value is cut after the prefix and percent-decoded.
            return table is null ? string.Empty : Uri.UnescapeDataString(table["table=".Length..]);
        }

        private int _qrSize = 240;

        private static readonly int[] QrSizes = [220, 240, 260];

        private static string BuildQrDataUrl(string value)
        {
            using var generator = new QRCodeGenerator();
            using var qrCodeData = generator.CreateQrCode(value, QRCodeGenerator.ECCLevel.Q);
            // The argument sets pixels per module.
            var svg = new SvgQRCode(qrCodeData).GetGraphic(6);
            return "data:image/svg+xml;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(svg));
        }

        private async Task CopyAsync()
        {
            await JSRuntime.InvokeVoidAsync("posPrint.copyText", MenuUrl);
            // The toast shows only once the interop call completes; if the call throws, no toast
            // is shown.
            Snackbar.Add("Digital menu link copied.", Severity.Success);
        }

        private void Close()
        {
            MudDialog.Close();
        }
    }
}
