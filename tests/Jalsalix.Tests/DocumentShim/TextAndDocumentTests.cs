/*
 * Runs the shim's text, selection, document and host calls in one sequence on a single document,
 * so each step depends on the state left by the steps before it. Replaced formatting is what later
 * selections read as HTML, the cursor from MoveCursorAfterParagraph is where SendText writes, and
 * Save must follow the edits for the file checks to see them. A second test opens a file holding a
 * NUL character and expects it to become the active document.
 */
using System;
using System.IO;
using Jalsalix.DocumentShim.DocumentObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalsalix.Tests.DocumentShim
{
    public class TextAndDocumentTests
    {
        /// <summary>
        /// Job 5: text is replaced with formatting, found, selected and read back as HTML; the
        /// document is saved, measured and opened; the host shows the browser.
        /// </summary>
        [Fact]
        public void TextSelectionAndDocumentCallsWorkOnTheOpenDocument()
        {
            var d = new ShimDocument();
            // A GUID name keeps runs from sharing a file, and SaveAs2 gives the document the path
            // that the path calls later return.
            var path = Path.Combine(Path.GetTempPath(), "ds_doc_" + Guid.NewGuid().ToString("N") + ".txt");
            d.Doc.SaveAs2(path);
            int roe = d.At(ShimDocument.Roe);

            // Only the tagged part becomes bold. "Roe v. Wade" is 11 characters, so the bold run
            // ends at roe + 11.
            d.Shim.ReplaceTextInRange(roe, roe + ShimDocument.Roe.Length, "<strong>Roe v. Wade</strong>, 410 U.S. 113 (1973)");
            // Word reports Bold as nonzero for bold text, so only "not zero" is checked.
            Assert.NotEqual(0, d.Doc.Range(roe, roe + 11).Bold);
            Assert.Equal(0, d.Doc.Range(roe + 11, roe + 20).Bold);
            // The edit must mark the document unsaved, which Save reverses below.
            Assert.False(d.Shim.IsDocumentSaved());

            var found = JsonConvert.DeserializeObject<JalsalixRange>(d.Shim.SelectText("Roe v. Wade"));
            Assert.Equal(roe, found.Start);
            Assert.Equal("Roe v. Wade", (string)JObject.Parse(d.Shim.GetSelection())["Text"]);
            d.Shim.CollapseSelection();
            // Collapsing moves the selection to its end, which is the first character after "Roe
            // v. Wade".
            Assert.Equal(roe + 11, d.App.Selection.Start);
            Assert.Equal(roe + 11, d.App.Selection.End);
            var selected = JObject.Parse(d.Shim.SelectRange(JsonConvert.SerializeObject(found)));
            // The tags are rebuilt from Word's bold formatting, not from the string given earlier.
            Assert.Equal("<strong>Roe v. Wade</strong>", (string)selected["FormattedText"]);
            var cite = JsonConvert.SerializeObject(new JalsalixRange { Start = roe, End = roe + ShimDocument.Roe.Length });
            Assert.Equal("<strong>Roe v. Wade</strong>, 410 U.S. 113 (1973)", d.Shim.GetFormattedTextHtml(cite));
            var paragraph = JsonConvert.SerializeObject(new JalsalixRange { Start = 0, End = ShimDocument.First.Length, Text = ShimDocument.First });
            // Offset 13 and length 5 are taken within the paragraph range, which starts at 0 here,
            // and give "Brown".
            Assert.Equal("Brown", (string)JObject.Parse(d.Shim.GetSubrangeByOffsetAndLength(paragraph, 13, 5))["Text"]);

            // The cursor moves to the start of the second paragraph, so the sent text lands after
            // the first paragraph's mark.
            d.Shim.MoveCursorAfterParagraph(1);
            d.Shim.SendText("Sent. ");
            Assert.Contains("unconstitutional.\rSent. Later", d.Text);
            // The document has no content controls, so the result is an empty JSON array.
            Assert.Equal("[]", d.Shim.GetContentControls());

            Assert.Equal("Microsoft Word", (string)JObject.Parse(d.Shim.GetHostInformation())["Name"]);
            Assert.NotNull((string)JObject.Parse(d.Shim.GetOSInformation())["Platform"]);
            Assert.NotNull((string)JObject.Parse(d.Shim.GetEnvironmentInformation())["ShimVersion"]);
            Assert.Equal(path, d.Shim.GetDocumentPathName());
            Assert.Equal(path, d.Shim.GetFilePath());

            // Saving after the edits writes them to the file, which the next checks read.
            d.Shim.Save();
            Assert.True(d.Shim.IsDocumentSaved());
            Assert.Contains("Sent. Later", File.ReadAllText(path));
            Assert.Equal(new FileInfo(path).Length, d.Shim.GetFileSize());
            // Both the size and the Base64 content must match the bytes now on disk.
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(path)), d.Shim.GetContentBase64String());

            var other = Path.Combine(Path.GetTempPath(), "ds_other_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(other, ShimDocument.Second);
            // Opening adds a second document and makes it the active one.
            d.Shim.Open(other);
            Assert.Equal(2, d.App.Documents.Count);
            Assert.Equal(other, d.App.ActiveDocument.FullName);

            // The JSON fields map onto the host's dialog arguments. The null OpenArguments is
            // recorded as nothing, hence the trailing space in the expected call below.
            var dialog = d.Shim.ShowBrowserDialog("{\"Title\":\"Cite\",\"Url\":\"http://localhost/cite\",\"IsModal\":true,\"TopMost\":false,\"OpenArguments\":null}");
            Assert.Same(d.Shim, dialog);
            d.Shim.OpenBrowserWindow("http://localhost/help");
            // Both host requests must be recorded, in the order they were made.
            Assert.Equal(new[] { "dialog Cite http://localhost/cite True False ", "window http://localhost/help" }, d.Host.Calls);
        }

        /// <summary>
        /// A corrupted document (the stand-in reads a file holding a NUL character as one) is
        /// opened by the open-and-repair retry.
        /// </summary>
        [Fact]
        public void ACorruptedDocumentOpensByRepair()
        {
            var d = new ShimDocument();
            var path = Path.Combine(Path.GetTempPath(), "ds_corrupt_" + Guid.NewGuid().ToString("N") + ".txt");
            // The NUL is appended after the second paragraph's text.
            File.WriteAllText(path, ShimDocument.Second + "\0");

            d.Shim.Open(path);

            // The new file, not the original document, must end up active.
            Assert.Equal(path, d.App.ActiveDocument.FullName);
        }
    }
}
