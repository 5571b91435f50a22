window.posPrint = {
    downloadText(fileName, text, mimeType) {
        const url = URL.createObjectURL(new Blob([text], { type: mimeType || "text/plain;charset=utf-8" }));
        const link = document.createElement("a");
        link.href = url;
        link.download = fileName;
        document.body.appendChild(link);
        link.click();
        link.remove();
        setTimeout(() => URL.revokeObjectURL(url), 1000);
    },

    printHtml(title, html, mode) {
        const printWindow = window.open("", "_blank", "width=1024,height=768");
        if (!printWindow) {
            return false;
        }

        const reportCss = mode === "report"
            ? "body{font-family:Arial,sans-serif;color:#0f172a;font-size:12px;margin:16px}table{width:100%;border-collapse:collapse;margin:8px 0 16px}th,td{border:1px solid #e2e8f0;padding:6px;text-align:left}th{background:#f1f5f9}@page{size:A4;margin:10mm}"
            : "";
        printWindow.document.open();
        printWindow.document.write(/<html[\s>]/i.test(html)
            ? html
            : `<!DOCTYPE html><html><head><meta charset="utf-8"><title></title><style>${reportCss}</style></head><body>${html}</body></html>`);
        printWindow.document.close();
        printWindow.document.title = title;
        printWindow.focus();
        setTimeout(() => printWindow.print(), 300);
        return true;
    },

    async copyText(text) {
        if (navigator.clipboard && window.isSecureContext) {
            await navigator.clipboard.writeText(text);
            return;
        }

        const area = document.createElement("textarea");
        area.value = text;
        area.style.position = "fixed";
        area.style.opacity = "0";
        document.body.appendChild(area);
        area.select();
        document.execCommand("copy");
        area.remove();
    }
};

window.galdaNoHubQr = (() => {
    let stream = null;
    let video = null;
    let timer = 0;

    async function start(dotNetRef, videoElementId) {
        stop();
        if (!("BarcodeDetector" in window) || !navigator.mediaDevices?.getUserMedia) {
            await dotNetRef.invokeMethodAsync("OnHubQrScannerError", "This browser cannot scan QR codes. Paste the pairing link shown by Outlet Hub instead.");
            return;
        }

        try {
            const detector = new BarcodeDetector({ formats: ["qr_code"] });
            stream = await navigator.mediaDevices.getUserMedia({ video: { facingMode: "environment" } });
            video = document.getElementById(videoElementId);
            video.srcObject = stream;
            await video.play();
            const scan = async () => {
                if (!stream) {
                    return;
                }

                const codes = await detector.detect(video).catch(() => []);
                if (codes.length > 0) {
                    stop();
                    await dotNetRef.invokeMethodAsync("OnHubQrDetected", codes[0].rawValue);
                    return;
                }

                timer = setTimeout(scan, 250);
            };
            scan();
        } catch (error) {
            stop();
            await dotNetRef.invokeMethodAsync("OnHubQrScannerError", "The camera could not be started: " + (error?.message || error));
        }
    }

    function stop() {
        clearTimeout(timer);
        stream?.getTracks().forEach(track => track.stop());
        if (video) {
            video.srcObject = null;
        }
        stream = null;
        video = null;
    }

    return { start, stop };
})();
