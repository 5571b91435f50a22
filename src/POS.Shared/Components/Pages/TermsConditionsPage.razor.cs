/*
 * Renders a public terms-and-conditions page entirely from constant strings, with no injected
 * services, parameters or state. BuildRenderTree is the only method. It sets the browser tab title
 * through PageTitle and pushes meta and canonical tags into the document head through HeadContent.
 * It then writes the policy body and its stylesheet straight into the render tree as raw markup.
 * Nothing varies between renders, so every render produces the same frames, and the output changes
 * only when one of the four constants is edited. The body and stylesheet are tied together only by
 * the policy- class names they share.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace POS.Shared.Components.Pages;

/// <summary>
/// AllowAnonymous lets the route render without a signed-in user, so authorization-aware routing
/// does not send visitors to sign in first. AuthLayout wraps the output. The canonical link in
/// HeadMarkup repeats this route path, so the two must be kept in step when either changes.
/// </summary>
[AllowAnonymous]
[Layout(typeof(POS.Shared.Components.Layout.AuthLayout))]
[Route("/terms-and-conditions")]
public class TermsConditionsPage : ComponentBase
{
    /// <summary>
    /// Plain text handed to PageTitle through AddContent, so it is HTML-encoded rather than parsed;
    /// characters such as the vertical bar or an ampersand show literally in the tab title.
    /// </summary>
    private const string PageTitleText = "Terms and Conditions | GaldaNo";

    /// <summary>
    /// In a raw string literal, the closing quotes' indentation is stripped from every line, so the
    /// first tag starts at column zero and later lines keep four extra spaces, which HTML ignores.
    /// The text goes unencoded into the document head, so it must stay well-formed markup, and it
    /// appears only where a HeadOutlet renders the page's HeadContent.
    /// </summary>
    private const string HeadMarkup = """
        <meta name="description" content="Review the terms and conditions governing access to and use of the GaldaNo platform and related services.">
            <meta name="robots" content="index,follow">
            <link rel="canonical" href="https://galdano.example/terms-and-conditions">
        """;

    /// <summary>
    /// Holds the whole visible body as one raw HTML string. Because it goes through
    /// AddMarkupContent, Blazor does not parse it into components, so anchors here are plain links,
    /// and Razor syntax, binding or event handlers placed inside would not work. Every class used
    /// here, such as policy-page, policy-card, policy-alert, policy-danger and policy-contact-grid,
    /// is styled only by StyleMarkup, so renaming one means editing both strings. The trailing
    /// blank lines become trailing newlines in the output and do not change the layout.
    /// </summary>
    private const string PolicyMarkup = """
        <main class="policy-page"><header class="policy-header"><a class="policy-brand" href="/" aria-label="GaldaNo home"><img src="branding/galdano-wordmark-dark.svg" alt="GaldaNo"></a>
                <a class="policy-back" href="/">Back to website</a></header>

            <article class="policy-card"><section class="policy-hero"><span>Terms and Conditions</span>
                    <h1>Terms and Conditions</h1>
                    <p>Last updated: July 13, 2026</p></section>

                <div class="policy-alert"><strong>Important notice:</strong>
                    These Terms and Conditions govern your access to and use of the GaldaNo website, applications, POS, billing, inventory, accounting, GST, reporting, digital ordering and related services. By using GaldaNo, you agree to these terms.
                </div>

                <section><h2>1. Introduction</h2>
                    <p>GaldaNo is a business billing and operations platform for restaurants, cafes, bakeries, cloud kitchens, QSRs, takeaway counters, mobile phone retailers, garment stores, grocery and marts, service counters and other retail businesses.</p>
                    <p>GaldaNo is a product of <strong>Syrenix Software LLP</strong>, Northfield, Westmark, India. References to "GaldaNo", "we", "our" or "us" mean Syrenix Software LLP and the GaldaNo product, unless the context requires otherwise.</p>
                    <p>If you do not agree with these Terms, please do not access or use GaldaNo.</p></section>

                <section><h2>2. Definitions</h2>
                    <ul><li><strong>Services</strong> means the GaldaNo website, POS, billing, KOT, inventory, GST, accounting, reporting, digital ordering, outlet management, support and related services.</li>
                        <li><strong>Customer</strong> or <strong>you</strong> means the business, outlet owner, staff member, counter user, administrator or other person using the Services.</li>
                        <li><strong>Business Data</strong> means data entered, generated or processed through GaldaNo, including products, prices, taxes, invoices, KOTs, orders, payments, customer records, stock and reports.</li>
                        <li><strong>Account</strong> means your registered GaldaNo workspace, outlet, counter, user or subscription access.</li></ul></section>

                <section><h2>3. Eligibility and Account Registration</h2>
                    <p>You may use GaldaNo only for lawful business purposes. You are responsible for providing accurate account, business, outlet, tax and contact information, and for keeping it updated.</p>
                    <ul><li>You are responsible for all activity under your account, outlet, counter and staff users.</li>
                        <li>You must keep login credentials confidential and restrict access to authorized users only.</li>
                        <li>You must promptly notify us of unauthorized access, misuse or security concerns.</li>
                        <li>We may suspend access if account information is false, incomplete, risky or used in violation of these Terms.</li></ul></section>

                <section><h2>4. License to Use GaldaNo</h2>
                    <p>Subject to these Terms and payment of applicable fees, we grant you a limited, non-exclusive, non-transferable and revocable right to use GaldaNo for your internal business operations.</p>
                    <p>You may not copy, resell, sublicense, reverse engineer, modify, misuse or attempt to gain unauthorized access to the Services, source code, databases, infrastructure or other customer accounts.</p></section>

                <section><h2>5. Acceptable Use</h2>
                    <p>You agree to use GaldaNo responsibly and in compliance with applicable laws, including tax, GST, accounting, consumer, employment, data protection and payment-related requirements.</p>
                    <ul><li>Do not use GaldaNo for illegal, fraudulent, harmful, deceptive or abusive activities.</li>
                        <li>Do not upload malicious code, disrupt services, bypass security or interfere with other users.</li>
                        <li>Do not submit false invoices, fake transactions or misleading business records.</li>
                        <li>Do not use GaldaNo to send spam, unauthorized marketing or unlawful communications.</li>
                        <li>Do not misuse demo, trial, support, integration or payment workflows.</li></ul></section>

                <section><h2>6. Business Data and Compliance</h2>
                    <p>Your Business Data belongs to your business. You are responsible for verifying the accuracy of products, prices, discounts, tax/GST rates, invoices, purchase entries, stock values, customer records, staff records and reports generated through GaldaNo.</p>
                    <p>GaldaNo helps you manage billing, inventory, GST, accounting and reporting workflows, but it does not replace professional tax, legal or accounting advice. You should review important records before filing returns, issuing final invoices or making business decisions.</p></section>

                <section><h2>7. Payments, Subscription and Billing</h2>
                    <ul><li>Some GaldaNo features may require a paid subscription, plan, setup fee, renewal fee, usage fee or integration charge.</li>
                        <li>Fees, plan limits, features and renewal terms may vary by business type, outlet count, modules, users, counters, devices and integrations.</li>
                        <li>Taxes, GST, payment gateway fees or other statutory charges may be added where applicable.</li>
                        <li>Unless agreed otherwise in writing, fees paid for subscriptions, setup, customization, onboarding or renewals are non-refundable.</li>
                        <li>We may suspend or restrict services for overdue payments, failed renewals or payment disputes.</li></ul></section>

                <section><h2>8. Trials, Demos and Beta Features</h2>
                    <p>We may offer demos, trials, pilot access, beta modules or early features. These may be limited, changed, withdrawn or discontinued at any time. Trial or beta features may not include all production safeguards and should not be relied on for critical business use unless we confirm otherwise in writing.</p></section>

                <section><h2>9. Integrations and Third-Party Services</h2>
                    <p>GaldaNo may connect with payment providers, printers, delivery platforms, WhatsApp or SMS providers, analytics tools, hosting services, accounting tools and other third-party systems. Third-party services are governed by their own terms, charges and policies.</p>
                    <p>We are not responsible for delays, outages, errors, pricing changes, data handling or service failures caused by third-party platforms, networks, devices, operating systems, printers or payment providers.</p></section>

                <section><h2>10. Hardware, Devices and Local Setup</h2>
                    <p>GaldaNo may be used across desktops, tablets, mobiles, counters, printers and related hardware where supported. You are responsible for maintaining compatible devices, browsers, internet, local network, printer configuration and operating system updates.</p>
                    <p>Performance can be affected by device quality, network speed, browser settings, local printer drivers, power issues and third-party software installed on your systems.</p></section>

                <section><h2>11. Intellectual Property</h2>
                    <p>GaldaNo, its software, website, designs, workflows, logos, brand assets, reports, templates, code, documentation and related materials are owned by Syrenix Software LLP or its licensors. These Terms do not transfer any intellectual property rights to you.</p>
                    <p>You may not use GaldaNo branding, screenshots, marketing material or product assets in a misleading way or without permission, except for reasonable internal business use.</p></section>

                <section><h2>12. Confidentiality</h2>
                    <p>Both parties may receive confidential business, technical, pricing, product, customer or operational information. Each party agrees to protect confidential information with reasonable care and use it only for purposes related to the Services.</p></section>

                <section><h2>13. Privacy</h2>
                    <p>Our collection and use of personal and business information is described in our <a href="/privacy-policy">Privacy Policy</a>. By using GaldaNo, you agree that we may process information as described there and as required to provide the Services.</p></section>

                <section><h2>14. Service Availability and Support</h2>
                    <p>We work to keep GaldaNo reliable and secure, but we do not guarantee uninterrupted, error-free or always-available service. Maintenance, upgrades, network issues, hosting incidents, device problems or third-party outages may affect access.</p>
                    <p>Support may be provided by email, phone, remote assistance or other channels based on your plan and business requirements.</p></section>

                <section><h2>15. Disclaimer</h2>
                    <div class="policy-danger"><strong>As-is basis:</strong>
                        GaldaNo is provided on an "as is" and "as available" basis to the maximum extent permitted by law. We disclaim warranties of merchantability, fitness for a particular purpose, non-infringement, uninterrupted operation, error-free results, financial outcome, tax accuracy or business profitability.
                    </div></section>

                <section><h2>16. Limitation of Liability</h2>
                    <p>To the maximum extent permitted by law, Syrenix Software LLP and GaldaNo will not be liable for indirect, incidental, special, consequential, punitive or exemplary damages, including loss of profit, revenue, goodwill, data, business opportunity, customers or expected savings.</p>
                    <p>Our total liability for any claim related to the Services will not exceed the amount paid by you to GaldaNo for the affected paid service during the three months immediately before the event giving rise to the claim.</p></section>

                <section><h2>17. Suspension and Termination</h2>
                    <p>We may suspend or terminate access if you violate these Terms, fail to pay fees, misuse the Services, create security risk, breach law, infringe rights or use GaldaNo in a way that harms the platform or other users.</p>
                    <p>You may stop using GaldaNo at any time. Certain legal, payment, tax, audit, confidentiality and liability obligations may continue after termination.</p></section>

                <section><h2>18. Changes to These Terms</h2>
                    <p>We may update these Terms from time to time. Updated Terms will be posted on this page with a revised "Last updated" date. Continued use of GaldaNo after changes are posted means you accept the updated Terms.</p></section>

                <section><h2>19. Governing Law and Jurisdiction</h2>
                    <p>These Terms are governed by the laws of India. Subject to applicable law, courts located in Northfield, Westmark, India will have jurisdiction over disputes arising from or relating to these Terms or the Services.</p></section>

                <section><h2>20. Contact Us</h2>
                    <div class="policy-contact-grid"><div><strong>Support</strong>
                            <a href="mailto:support@galdano.example">support@galdano.example</a></div>
                        <div><strong>Sales</strong>
                            <a href="mailto:sales@galdano.example">sales@galdano.example</a></div>
                        <div><strong>Compliance</strong>
                            <a href="mailto:compliance@galdano.example">compliance@galdano.example</a></div>
                        <div><strong>Phone</strong>
                            <a href="tel:+910000000000">+91 0000000000</a></div></div>
                    <p><strong>Syrenix Software LLP</strong><br>Northfield, Westmark, India</p></section></article></main>


        """;

    /// <summary>
    /// Emitted as a style element in the body, so these rules exist only while this page is
    /// rendered. While they exist they are global, and any other element carrying a policy- class
    /// would pick them up. Header and card both cap at 1060px and centre with auto margins. The
    /// contact grid's minmax(0, 1fr) columns keep a long address from forcing its column wider than
    /// the other. Below 680px, padding shrinks, the header becomes a one-column grid that stacks
    /// brand and back link, and the contact grid collapses to one column.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            .policy-page {
                min-height: 100vh;
                padding: 28px;
                color: #101725;
                font-family: "Public Sans", Arial, sans-serif;
                background:
                    radial-gradient(circle at 80% 10%, rgba(20, 184, 166, .12), transparent 22%),
                    linear-gradient(135deg, #f8fafc, #eefaf7);
            }

            .policy-header {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 24px;
                max-width: 1060px;
                margin: 0 auto 22px;
            }

            .policy-brand img {
                display: block;
                width: 168px;
                height: 44px;
                object-fit: contain;
            }

            .policy-back {
                min-height: 44px;
                padding: 0 18px;
                border: 1px solid rgba(8, 123, 116, .18);
                border-radius: 999px;
                display: inline-flex;
                align-items: center;
                color: #087b74;
                font-weight: 700;
                text-decoration: none;
                background: rgba(255, 255, 255, .86);
            }

            .policy-card {
                max-width: 1060px;
                margin: 0 auto;
                padding: 42px;
                border: 1px solid rgba(16, 23, 37, .08);
                border-radius: 24px;
                background: rgba(255, 255, 255, .96);
                box-shadow: 0 34px 90px rgba(16, 23, 37, .1);
            }

            .policy-hero {
                padding-bottom: 26px;
                border-bottom: 1px solid rgba(8, 123, 116, .18);
            }

            .policy-hero span {
                color: #087b74;
                font-size: 13px;
                font-weight: 700;
                letter-spacing: .13em;
                text-transform: uppercase;
            }

            .policy-hero h1 {
                margin: 10px 0 0;
                font-size: clamp(36px, 4vw, 54px);
                line-height: 1.06;
                font-weight: 600;
            }

            .policy-hero p {
                margin: 12px 0 0;
                color: #657084;
                font-weight: 650;
            }

            .policy-card section {
                margin-top: 30px;
            }

            .policy-card h2 {
                margin: 0 0 12px;
                padding-left: 14px;
                border-left: 4px solid #087b74;
                color: #087b74;
                font-size: 24px;
                line-height: 1.22;
                font-weight: 600;
            }

            .policy-card p,
            .policy-card li {
                color: #334155;
                font-size: 15px;
                line-height: 1.74;
                font-weight: 550;
            }

            .policy-card a {
                color: #087b74;
                font-weight: 700;
            }

            .policy-card ul {
                display: grid;
                gap: 7px;
                margin: 12px 0 0;
                padding-left: 22px;
            }

            .policy-alert {
                margin-top: 24px;
                padding: 16px 18px;
                border: 1px solid rgba(245, 158, 11, .28);
                border-left: 4px solid #f59e0b;
                border-radius: 12px;
                background: #fffbeb;
                color: #78350f;
                line-height: 1.65;
            }

            .policy-danger {
                margin-top: 16px;
                padding: 18px;
                border: 1px solid rgba(239, 68, 68, .24);
                border-left: 4px solid #ef4444;
                border-radius: 14px;
                background: #fef2f2;
                color: #7f1d1d;
                line-height: 1.7;
                font-weight: 600;
            }

            .policy-contact-grid {
                display: grid;
                grid-template-columns: repeat(2, minmax(0, 1fr));
                gap: 14px;
                margin: 18px 0;
            }

            .policy-contact-grid div {
                padding: 18px;
                border: 1px solid rgba(8, 123, 116, .14);
                border-radius: 14px;
                background: #ecfdf5;
            }

            .policy-contact-grid strong,
            .policy-contact-grid a {
                display: block;
            }

            .policy-contact-grid strong {
                margin-bottom: 6px;
                color: #101725;
                font-weight: 600;
            }

            @media (max-width: 680px) {
                .policy-page {
                    padding: 16px;
                }

                .policy-header,
                .policy-contact-grid {
                    grid-template-columns: 1fr;
                }

                .policy-header {
                    display: grid;
                }

                .policy-card {
                    padding: 24px;
                    border-radius: 18px;
                }
            }
        </style>
        """;

    /// <summary>
    /// Written by hand instead of from Razor markup. The sequence numbers 0 to 9 are literal
    /// constants in source order. The diffing algorithm uses them to match frames between renders,
    /// so they must stay unique and fixed rather than computed, and any new frame needs its own
    /// unused number. Numbers 2 and 6 sit inside child fragments, which are built separately, so
    /// they need only be unique within their own lambda.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Opening a component frame, adding its attributes and closing it must happen in exactly
        // this order; adding an attribute after a child frame or content throws.
        builder.OpenComponent<PageTitle>(0);
        // The cast gives the lambda a delegate type, since AddAttribute cannot infer
        // RenderFragment from a bare lambda. PageTitle receives it as its ChildContent parameter
        // and renders the encoded title text.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, PageTitleText)));
        builder.CloseComponent();
        // A literal newline between the title and head components, matching the whitespace Razor
        // would emit; it changes only whitespace in the output, not layout.
        builder.AddMarkupContent(3, "\n");

        // HeadContent moves its child markup into the document head, so the meta and link tags
        // land there instead of in the body where this component sits.
        builder.OpenComponent<HeadContent>(4);
        // AddMarkupContent inserts HeadMarkup as unencoded HTML; with AddContent the tags would
        // show up as visible text.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(head => head.AddMarkupContent(6, HeadMarkup)));
        builder.CloseComponent();
        // A blank-line text node separating the head-related frames from the page body; like the
        // newline above, it only affects whitespace in the output.
        builder.AddMarkupContent(7, "\n\n");

        // Body and styles are separate markup frames. The policy content comes first and the style
        // element after it, which still works because a style element in the body applies to the
        // whole document wherever it sits.
        builder.AddMarkupContent(8, PolicyMarkup);
        // Removing this call leaves the policy markup unstyled, since StyleMarkup is the only
        // place here that defines the policy- classes used by PolicyMarkup.
        builder.AddMarkupContent(9, StyleMarkup);
    }
}
