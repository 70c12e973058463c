/*
 * Holds the license agreement text as two static strings written in a small inline markup rather
 * than plain text. No code here renders or parses that markup; the fields are only data.
 */
using System.Linq;

namespace UserManagement
{
    /// <summary>
    /// Has no instance members, so it serves only as a holder for the two public static strings.
    /// </summary>
    public class EULA
    {

        /// <summary>
        /// Full agreement text. Lines start with markers such as /title, /s12 or /h1, and links are
        /// written as /link[label](target). A /n marks a break, and most are followed by a real CR
        /// LF pair in the literal. Paragraph ends use /n/n followed by two CR LF pairs, so the
        /// string carries breaks both as markers and as raw characters. Whatever displays it must
        /// strip or act on these markers, or they appear as literal text. As a public non-readonly
        /// static field, it can be reassigned from anywhere, and every later reader sees the new
        /// value.
        /// </summary>
        public static string eulaText = "/title End User License Agreement (EULA) /n\r\n/s12 Last Updated: 2025-03-24 /n/n\r\n\r\nThis End User License Agreement (\"Agreement\") is a legal agreement between you (\"User\" or \"you\") and Veltrix Labs (\"Company,\" \"we,\" \"us\") for the use of the Veltrix Revit Plugin (\"Software\"). /n/n\r\n\r\nBy installing, accessing, or using this Software, you agree to be bound by the terms of this Agreement. If you do not agree, do not install or use the Software. /n/n\r\n\r\n/h1 1. LICENSE GRANT /n\r\nYou are granted a non-exclusive, non-transferable, revocable license to use this Software only for its intended purpose within Autodesk Revit. /n\r\nYou may not sublicense, sell, rent, lease, distribute, or otherwise transfer the Software to any third party. /n\r\nYou may not modify, reverse-engineer, decompile, or disassemble the Software, except as permitted by law. /n\r\nThe Software is licensed, not sold, and all rights remain with the Company. /n/n\r\n\r\n/h1 2. INSTALLATION AND ACTIVATION /n\r\nThis Software may require activation or online authentication. /n\r\nYou must accept this Agreement before using the Software. /n\r\nA valid license is required for continued use. /n/n\r\n\r\n/h1 3. LICENSE MODEL AND CHANGES /n\r\nThe Software may be offered under a free, subscription-based, or perpetual license model. /n\r\nThe Company reserves the right to change the license model (e.g., from free to paid) at any time, with prior notice provided through the Software, /link[our website](https://veltrix.example) or email. /n\r\nContinued use of the Software after such changes constitutes your agreement to the new license terms. /n/n\r\n\r\n/h1 4. INTELLECTUAL PROPERTY RIGHTS /n\r\nAll trademarks, copyrights, and intellectual property rights in the Software remain the exclusive property of the Company. /n\r\nYou may not claim ownership of any part of the Software, including modifications or derivative works. /n/n\r\n\r\n/h1 5. PRIVACY & DATA COLLECTION /n\r\nThis Software may collect anonymous usage data for performance improvement. /n\r\nNo personally identifiable information (PII) is collected without your consent. /n\r\nRefer to our /link[Privacy Policy](https://veltrix.example/privacy) for full details. /n/n\r\n\r\n/h1 6. UPDATES AND SUPPORT /n\r\nThe Company may release updates, patches, or new versions of the Software. /n\r\nUpdates may be automatic or require manual installation. /n\r\nThe Company is not obligated to provide support or maintenance. /n/n\r\n\r\n/h1 7. LIMITATION OF LIABILITY /n\r\nThe Software is provided \"AS IS\" without warranties. /n\r\nWe do not guarantee the Software will be error-free, uninterrupted, or suitable for your needs. /n\r\nIn no event shall the Company be liable for any damages (including lost profits, business interruptions, or data loss) arising from the use of this Software. /n/n\r\n\r\n/h1 8. TERMINATION /n\r\nThis Agreement terminates automatically if you violate any terms. /n\r\nYou may terminate this Agreement by uninstalling the Software. /n\r\nUpon termination, you must delete all copies of the Software. /n/n\r\n\r\n/h1 9. GOVERNING LAW /n\r\nThis Agreement shall be governed by the laws of [Your Country/State], without regard to conflict of laws principles. /n\r\nAny disputes must be resolved in the courts of [Your Jurisdiction]. /n/n\r\n\r\n/h1 10. ACCEPTANCE /n\r\nBy installing or using this Software, you acknowledge that you have read and agreed to this Agreement. /n\r\nIf you do not agree, you must not install or use the Software. /n/n\r\n\r\n/h1 11. CONTACT INFORMATION /n\r\nFor questions about this Agreement, contact us at: /n\r\nEmail: /link[info@veltrix.example](mailto:info@veltrix.example) /n\r\nWebsite: /link[Veltrix](https://veltrix.example) /n";

        /// <summary>
        /// Shorter variant that repeats the opening of eulaText exactly, with the same markers, and
        /// stops right after the word "and ". Editing the opening of eulaText does not update this
        /// copy, so the two must be changed together to stay identical.
        /// </summary>
        public static string eulaSmallText = "/title End User License Agreement (EULA) /n\r\n/s12 Last Updated: 2025-03-24 /n/n\r\n\r\nThis End User License Agreement (\"Agreement\") is a legal agreement between you (\"User\" or \"you\") and ";
    }
}
