/*
 * Exposes a word-processor document to a script host through one COM-visible abstract facade.
 * Callers pass and receive JSON strings. Each public method deserializes its input, forwards it to
 * one of the host-specific services that a subclass supplies through the abstract properties, and
 * serializes the result. Text written through BookmarkManager, DomOperations and TextFormatter has
 * its formatting tokens stripped first, and the formatting is applied afterwards. Two pieces of
 * state persist across calls: the chunk dictionary filled by callback-based chunking, and the task
 * from the latest flag or link insertion, which GetTaskStatus reads. The TOA methods work as a
 * group: InsertTOA creates prefixed bookmarks, and DoesToaExist checks for them and may call
 * RemoveTOA to clear blank ones.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Diagnostics;
using Jalsalix.DocumentShim.DocumentBookmark;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.HyperlinkManager;
using Jalsalix.DocumentShim.Host;
using Jalsalix.DocumentShim.TableOfAuthority;
using Jalsalix.DocumentShim.SystemInformation;
using Jalsalix.Interop;
using Jalsalix.Utility;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Jalsalix.DocumentShim.TextFormatting;
using Newtonsoft.Json.Linq;

namespace Jalsalix.DocumentShim
{
	/// <summary>
	/// ComVisible plus MarshalByRefObject lets COM clients and other application domains hold a
	/// reference to one live instance rather than a copy. That is why every public method takes and
	/// returns only strings, numbers or booleans, with structured data carried as JSON.
	/// </summary>
	[ComVisible(true)]
	public abstract class DocumentShim : MarshalByRefObject
	{
		/// <summary>
		/// Set once by the constructor and never null afterwards. It is read only through the
		/// HostOperations property, so a subclass can substitute another host.
		/// </summary>
		private readonly IHostOperations hostOperations;
		/// <summary>
		/// These abstract properties are the seams a host-specific subclass fills in. The public
		/// methods below mostly translate JSON and forward to one of them, so behavioral
		/// differences between hosts live in those implementations.
		/// </summary>
		protected abstract DocumentChunk.IDocumentChunker DocumentChunker { get; }
		protected abstract IBookmarkManager BookmarkManager { get; }
		protected abstract ITextFormatter TextFormatter { get; }
		protected abstract IDomOperations DomOperations { get; }
		protected abstract ITableOfAuthoritiesManager TableOfAuthoritiesManager { get; }
		protected abstract IHyperLink HyperLink { get; }
        protected abstract IHyperlinkManager HyperlinkManager { get; }
        /// <summary>
        /// Filled by GetDocumentChunksAsync with cleaned chunks keyed by sequence number. Nothing
        /// in this class removes entries, so they accumulate across calls.
        /// </summary>
        private ConcurrentDictionary<int, Jalsalix.DocumentShim.DocumentChunk.WordChunk> Chunks { get; set; }

		/// <summary>
		/// Holds the task from the most recent flag or link insertion. Each insert method
		/// overwrites it, so GetTaskStatus only ever reports the latest one.
		/// </summary>
		private Task flagsLinksTask;

		public abstract string GetHostInformation();

        public abstract string GetDocumentPathName();

        public void HighlightBookmark(string bookmarkId)
        {
            BookmarkManager.SelectBookmark(bookmarkId);
        }

		public void HighlightBookmarks(string bm1, string bm2)
		{
			BookmarkManager.SelectBookmarks(bm1, bm2);
		}

		public void ClearBookmarkSelection()
		{
			BookmarkManager.ClearBookmarkSelection();
		}

		public void RefreshDocumentDisplay()
		{
			DomOperations.RefreshDocumentDisplay();
		}

		public void ToggleRevealCodes()
		{
			DomOperations.ToggleRevealCodes();
		}

        /// <summary>
        /// The host dependency is checked up front so ShowBrowserDialog and OpenBrowserWindow never
        /// reach a null host. The chunk dictionary is created here because its setter is private.
        /// </summary>
        public DocumentShim(IHostOperations hostOps)
        {
            if (hostOps == null)
            {
                throw new ArgumentNullException("hostOps");
            }
            hostOperations = hostOps;
            Chunks = new ConcurrentDictionary<int, WordChunk>();
        }

		/// <summary>
		/// `range` is a JSON JalsalixRange, and offset and length count within its text, as
		/// getFormattedTextHtml's call with 0 and Text.Length shows. The fourth argument is fixed
		/// at false, while includeFormatting decides whether the returned range carries formatted
		/// HTML.
		/// </summary>
		public string GetSubrangeByOffsetAndLength(string range, int offset, int length, bool includeFormatting = false)
		{
			var jalsalixRange = JsonConvert.DeserializeObject<JalsalixRange>(range);
			return JsonConvert.SerializeObject(DomOperations.GetSubrangeByOffsetAndLength(jalsalixRange, offset, length, false, includeFormatting));
		}

		public void UpdateBookmark(
			string bookmarkId,
			int start,
			int end,
			string text,
			Chunk.Location location = Chunk.Location.Body,
			int locationIndex = 1,
			string textColorName = null,
			bool updateFormatLength = false)
		{
			// The bookmark is looked up before any text is written. A missing id is rejected with
			// ArgumentException before anything in the document changes.
			var jalsalixBookmark = BookmarkManager.GetBookmark(bookmarkId);
			// Text arrives HTML-encoded, so entities such as &amp; become their characters first.
			// Each U+2011 hyphen is then swapped for character code 30 before the formatting
			// tokens are parsed.
			text = WebUtility.HtmlDecode(text).Replace('‑', (char)30);

			if (jalsalixBookmark == null)
			{
				throw new ArgumentException("The provided bookmark id does not exist in the document");
			}

			// Formatting steps are read from the tokenized text, and only the token-free text is
			// written into the range. Both must come from the same decoded string.
			var steps = TextFormatter.GetFormattingSteps(text);

			jalsalixBookmark.Range.Text = TextFormatter.StripFormattingTokens(text);

			// A start of -1 is a sentinel meaning keep the bookmark's current bounds, and the
			// passed end is then ignored too. Example: start -1 and end 50 on a bookmark spanning
			// 10–20 keeps 10–20.
			if (start == -1)
			{
				start = jalsalixBookmark.Range.Start;
				end = jalsalixBookmark.Range.End;
			}

			jalsalixBookmark.Range.Start = start;
			jalsalixBookmark.Range.End = end;
			// Location and its index say where in the document the offsets apply, defaulting to
			// the body with index 1.
			jalsalixBookmark.Range.Location = location;
			jalsalixBookmark.Range.LocationIndex = locationIndex;

			BookmarkManager.UpdateBookmark(jalsalixBookmark);

			// We need to refresh the bookmark for some reason.....
			jalsalixBookmark = BookmarkManager.GetBookmark(bookmarkId);

			// Formatting goes onto the re-read range, not the object just written, together with
			// the caller's color name and the bookmark id.
			TextFormatter.ApplyFormattingSteps(jalsalixBookmark.Range, steps.ToList(), textColorName, false, jalsalixBookmark.Id, false);
		}

		public void ReplaceTextInRange(
			int start,
			int end,
			string text,
			Chunk.Location location = Chunk.Location.Body,
			int locationIndex = 1,
			string textColorName = "")
		{
			// The range is looked up first. A null result means the offsets name no range, and
			// ArgumentException is thrown after the text has been decoded.
			var range = DomOperations.GetRange(start, end, location, locationIndex);
			text = WebUtility.HtmlDecode(text);

			if (range == null)
			{
				throw new ArgumentException("The provided range does not exist in the document");
			}

			// Only null skips the color change; the default empty string is still assigned to
			// FontColor.
			if (textColorName != null)
			{
				range.FontColor = textColorName;
			}

			var steps = TextFormatter.GetFormattingSteps(text);
			var substitute = TextFormatter.StripFormattingTokens(text);

			// Text is written and the range pushed back only when the stripped text differs, so an
			// unchanged string causes no document update. The formatting steps below are still
			// applied in every case.
			if (!substitute.Equals(range.Text))
			{
				range.Text = substitute;
				DomOperations.UpdateRange(range);
			}

			TextFormatter.ApplyFormattingSteps(range, steps.ToList(), null, false, "", false);
		}

		/// <summary>
		/// Only Start, End, Location and LocationIndex are taken from the JSON. The range is
		/// re-read from the document, so any text in the JSON is ignored and the HTML reflects the
		/// current document.
		/// </summary>
		public string GetFormattedTextHtml(string formatLocation)
		{
			var jalsalixRange = JsonConvert.DeserializeObject<JalsalixRange>(formatLocation);
			var freshRange = DomOperations.GetRange(
                    jalsalixRange.Start,
                    jalsalixRange.End,
                    jalsalixRange.Location,
                    jalsalixRange.LocationIndex);
            return getFormattedTextHtml(freshRange);
		}

        /// <summary>
        /// Returns an empty string for a null range or null text. Otherwise it requests the whole
        /// range as a subrange from offset 0 with formatting on. Example: text "Smith v. Jones" has
        /// 14 characters, giving offset 0 and length 14.
        /// </summary>
        private string getFormattedTextHtml(JalsalixRange range)
        {
            string formattedHtmlText = string.Empty;
            if (range != null)
            {
                if (range.Text != null)
                {
                    formattedHtmlText = DomOperations.GetSubrangeByOffsetAndLength(
                        range,
                        0,
                        range.Text.Length,
                        false, 
                        true).FormattedText;
                }
            }
            return formattedHtmlText;
        }

		public string GetContentControls()
		{
			var contentcontrols = DomOperations.GetContentControls();
			return contentcontrols.ToJson();
		}

		/// <summary>
		/// Runs synchronously despite its name. Results go to the optional script callback, not the
		/// return value. Every exception is caught, so a callback always receives either the chunk
		/// JSON or an empty array.
		/// </summary>
		public void GetDocumentChunksAsync(bool useLocalCiteFinding, string jurisdiction, string productViewId, object jsmethod = null)
		{
			try
			{
                var message = string.Format("userLocalCiteFinding:{0}, jurisdiction:{1}, productViewId:{2}",
                    useLocalCiteFinding.ToString(), jurisdiction, productViewId);

                                LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.DocumentShim.GetDocumentChunksAsync", message);

				var wordChunks = DocumentChunker.GetChunksAsync();

				StringBuilder sbMessage = new StringBuilder();

				// With local cite finding, the chunk list is replaced by the one the chunker
				// derives from the plain chunks plus the jurisdiction and product view id.
				if (useLocalCiteFinding)
				{
					wordChunks = this.DocumentChunker.GetLocalCiteChunksAsync(wordChunks.ToList(), jurisdiction, productViewId);
				}

				if (LoggerFactory.LogDebugEnabled)
				{
					sbMessage.AppendLine("Document Chunks After Cleaning");
					sbMessage.Append(DocumentChunk.Chunk.Format(null, true));
				}

				// Chunks are cleaned in parallel. sbMessage is a StringBuilder shared by every
				// worker, so each append takes its lock. Chunks is keyed by SequenceNumber, so a
				// later chunk with the same number replaces the earlier one.
				Parallel.ForEach(
					wordChunks,
					(docChunk) =>
						{
							docChunk.Text = TextProcessing.GetCleanText(docChunk.Text, false);
							if (LoggerFactory.LogDebugEnabled)
							{
								lock (sbMessage)
								{
									sbMessage.Append(WordChunk.Format(docChunk));
								}
							}
							this.Chunks[docChunk.SequenceNumber] = docChunk;
						});

				if (jsmethod != null)
				{
					// The callback is wrapped in JSCallable and handed a single argument: the
					// chunk list as a JSON string.
					var wordChunksCallback = new JSCallable(jsmethod);
					wordChunksCallback.Call(new object[] { JsonConvert.SerializeObject(wordChunks) });
				}
			}
			catch (Exception ex)
			{
                LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.DocumentShim.GetDocumentChunksAsync", "An error occurred while try to interact with Local Cite Finder COM server.", null, ex);
				// On failure the callback gets the JSON of an empty string array, "[]", so the
				// script side can parse a list either way.
				if (jsmethod != null)
				{
					var wordChunksCallback = new JSCallable(jsmethod);
					wordChunksCallback.Call(new object[] { JsonConvert.SerializeObject(new string[0]) });
				}
			}
		}

		/// <summary>
		/// Unlike the callback variant, this returns JSON directly and can be bounded by two
		/// bookmark ids. Null bounds are passed to the chunker as given.
		/// </summary>
		public string GetDocumentChunksV2(
			bool useLocalCiteFinding,
			string jurisdiction,
			string productViewId,
			string startBkmk = null,
			string endBkmk = null)
		{
			try
			{
                var message = string.Format("userLocalCiteFinding:{0}, jurisdiction:{1}, productViewId:{2}, startBkmk:{3}, endBkmk:{4}",
                    useLocalCiteFinding.ToString(), jurisdiction, productViewId, startBkmk, endBkmk);

                LoggerFactory.GetLogger().LogInfo("Jalsalix.DocumentShim.DocumentShim.GetDocumentChunksV2", message);

				var chunks = this.DocumentChunker.GetChunks(startBkmk, endBkmk);
				StringBuilder sbMessage = new StringBuilder();

				if (useLocalCiteFinding)
				{
					chunks = this.DocumentChunker.GetLocalCiteChunks(chunks, jurisdiction, productViewId);
				}

				if (LoggerFactory.LogDebugEnabled)
				{
					sbMessage.AppendLine("Document Chunks After Cleaning");
					sbMessage.Append(DocumentChunk.Chunk.Format(null, true));
				}

				foreach (var chunk in chunks)
				{
					// Order matters here. The nonbreaking-character version is built from the raw
					// text before Text is overwritten with the cleaned text. Swapping the two
					// lines would derive both values from already cleaned text.
					chunk.TextWithNonbreakingChars = TextProcessing.GetCleanTextWithNonbreakingChars(chunk.Text);
					chunk.Text = TextProcessing.GetCleanText(chunk.Text, false);
                    
					if (LoggerFactory.LogDebugEnabled)
					{
						sbMessage.Append(DocumentChunk.Chunk.Format(chunk));
					}
				}

                // The debug dump exists only when debug logging is on. It holds a header followed
                // by one formatted row per chunk.
                if (LoggerFactory.LogDebugEnabled)
                {
                    LoggerFactory.GetLogger().LogDebug("Jalsalix.DocumentShim.DocumentShim.GetDocumentChunksV2", sbMessage.ToString());
                }
                sbMessage.Clear();
                return chunks.ToJson();
            }
			catch (Exception ex)
			{
                LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.DocumentShim.GetDocumentChunksV2", "An error occurred while try to interact with Local Cite Finder COM server.", null, ex);
				// Any failure, including one from local cite finding, is logged and turned into
				// the JSON of an empty Chunks collection instead of an exception.
				return new Chunks().ToJson();
			}
		}

		public string GetParagraphs()
		{
			// Paragraphs are materialized into a list before serialization.
			return DomOperations.GetParagraphsForDocument().ToList().ToJson();
		}

		public int GetPageCount()
		{
			return DomOperations.GetPageCount;
		}

		public string GetOSInformation()
		{
			// Version keeps only major and minor, so an OS version 10.0.19045.0 becomes "10.0".
			// Bitness reflects the operating system, not the current process.
			OSInformation info = new OSInformation
			{
				Bitness = Environment.Is64BitOperatingSystem ? "64" : "32",
				ExtendedVersion = Environment.OSVersion.VersionString,
				Version = $"{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}",
				Platform = Environment.OSVersion.Platform.ToString(),
				ServicePack = Environment.OSVersion.ServicePack
			};

			return info.ToJson();
		}

		public string GetEnvironmentInformation()
		{
			/*.NET way to get the code base path/location - Assembly.GetExecutingAssembly() & FileVersionInfo.GetVersionInfo(String)*/
			var dllAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			// ShimVersion comes from the file the executing assembly was loaded from.
			System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(dllAssembly.Location);
			string shimVersion = fileInfo.FileVersion;

			//Get the .Net path for the Jalsalix.DocumentShim.dll assembly
			var codeBase = dllAssembly.GetName().CodeBase;

			// CodeBase is the assembly's original location, which can differ from Location when
			// shadow copying is on. DraftingVersion is read from Jalsalix.DocumentShim.dll in that
			// directory, and InstallPath is that same directory.
			fileInfo = FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(new Uri(codeBase).LocalPath) + "\\Jalsalix.DocumentShim.dll");

			var parentDirectory = new DirectoryInfo(Path.GetDirectoryName(new Uri(codeBase).LocalPath));

			EnvironmentInformation environmentInformation = new EnvironmentInformation();
			// Four-part runtime version, for example 4.0.30319.42000.
			environmentInformation.DotNetRuntimeVersion = string.Format(
				"{0}.{1}.{2}.{3}",
				Environment.Version.Major,
				Environment.Version.Minor,
				Environment.Version.Build,
				Environment.Version.Revision);
			environmentInformation.InstallPath = parentDirectory.FullName;
			environmentInformation.ShimVersion = shimVersion;
			environmentInformation.DraftingVersion = fileInfo.FileVersion;

			return environmentInformation.ToJson();
		}

		public string GetSelection(bool includeParentContentControl = false)
		{
			// The flag is forwarded to the DOM layer, and the resulting range is serialized
			// exactly as returned.
			var range = DomOperations.GetRangeForSelection(includeParentContentControl);

			return JsonConvert.SerializeObject(range);
		}

		public string SelectRange(string range)
		{
			var jalsalixRange = JsonConvert.DeserializeObject<JalsalixRange>(range);
			DomOperations.SelectRange(jalsalixRange);
			//Return back the selected range in word document
			var selectedRange = DomOperations.GetRangeForSelection();
			// Formatted HTML is best effort here. Any failure is swallowed, and the range is
			// returned with whatever FormattedText the selection lookup gave it.
			try
			{
				selectedRange.FormattedText = getFormattedTextHtml(selectedRange);
			}catch(Exception){}

			return JsonConvert.SerializeObject(selectedRange);
		}

		public string GetTableOfAuthoritiesTags(string startBookmark, string endBookmark)
		{
			return TableOfAuthoritiesManager.GetToaTags(startBookmark, endBookmark).ToJson();
		}


		/// <summary>
		/// Gets all paragraphs that are within the supplied range
		/// </summary>
		public string GetParagraphsForRange(string location)
		{
			var jalsalixRange = JsonConvert.DeserializeObject<JalsalixRange>(location);
			// The range's own Location is passed as the second argument, so the paragraphs come
			// from the same part of the document as the range.
			return JsonConvert.SerializeObject(DomOperations.GetParagraphsForRange(jalsalixRange, jalsalixRange.Location));
		}

		/// <summary>
		/// Virtual so a subclass can supply a different host; by default it returns the instance
		/// given to the constructor.
		/// </summary>
		protected virtual IHostOperations HostOperations
		{
			get
			{
				return hostOperations;
			}
		}

		public string GetBookmarksByPrefix(string prefix, bool useFormattedText)
		{
			var bookmarks = BookmarkManager.GetBookmarksByPrefix(prefix);
			// With useFormattedText, each bookmark's FormattedText is replaced by HTML from
			// getFormattedTextHtml, costing one subrange lookup per bookmark.
			if (useFormattedText)
			{
				foreach(var bookmark in bookmarks)
				{
					bookmark.Range.FormattedText = getFormattedTextHtml(bookmark.Range);
				}
			}
			return bookmarks.ToJson();
		}

		public string GetBookmarksInRange(string range)
		{
			var rangeObject = JsonConvert.DeserializeObject<JalsalixRange>(range);
			return DomOperations.GetBookmarksInRange(rangeObject).ToJson();
		}

		public string GetBookmarks(string bookmarkIdList, bool useFormattedText)
		{
			var bookmarkIds = JsonConvert.DeserializeObject<List<string>>(bookmarkIdList);
			// Ids are looked up one by one in list order. Unknown ids yield null and are dropped,
			// so the result can be shorter than the request without any error. Example:
			// ["a","missing","b"] returns bookmarks a and b.
			var bookmarkData = bookmarkIds.Select(bookmarkId => BookmarkManager.GetBookmark(bookmarkId)).ToList();

			bookmarkData.RemoveAll(bm => bm == null);

			if (useFormattedText)
			{
				foreach (var bookmark in bookmarkData)
				{
					bookmark.Range.FormattedText = getFormattedTextHtml(bookmark.Range);
				}
			}

			return bookmarkData.ToJson();
		}

		/// <summary>
		/// The request JSON holds bookmark ids, each with an optional offset and length. Each entry
		/// becomes its bookmark, narrowed to that subrange when Range is present.
		/// </summary>
		private string newGetBookmarkSubsets(string request, bool useFormattedText)
		{
			var subsets = JsonConvert.DeserializeObject<BookmarkSubsetsRequest>(request);
			// The Select is lazy, so the lookups and both ArgumentException checks run only at
			// ToList below. The first bad entry aborts the whole request and nothing is returned.
			var result = subsets.Requests.Select(bookmarkRequest =>
			{
				if (String.IsNullOrEmpty(bookmarkRequest.BookmarkId))
				{
					throw new ArgumentException("An empty or null bookmark ID was provided");
				}

				var bookmark = BookmarkManager.GetBookmark(bookmarkRequest.BookmarkId);

				if (bookmark == null)
				{
					throw new ArgumentException("The bookmark '" + bookmarkRequest.BookmarkId + "' was not found in the document");
				}

				if (bookmarkRequest.Range != null)
				{
					// Offset and length are relative to the bookmark's own range, and the narrowed
					// range replaces it in the result.
					bookmark.Range = DomOperations.GetSubrangeByOffsetAndLength(
						bookmark.Range,
						bookmarkRequest.Range.Offset,
						bookmarkRequest.Range.Length,
						false,
						useFormattedText);
				}

				// Without formatting, FormattedText is filled with the plain text so callers can
				// always read that field. GetBookmarkSubsets always passes true, so it never takes
				// this branch.
				if (!useFormattedText)
				{
					bookmark.Range.FormattedText = bookmark.Range.Text;
				}

				return bookmark;
			});

			return result.ToList().ToJson();
		}

		public string GetBookmarkSubsets(string request)
		{
			return newGetBookmarkSubsets(request, true);
		}

		public string GetFootnotes()
		{
			var result = DomOperations.GetFootnotes();

			return result.ToList().ToJson();
		}

		public string GetEndnotes()
		{
			var result = DomOperations.GetEndnotes();

			return result.ToList().ToJson();
		}

		public void AddBookmark(string jsonBookmark)
		{
			// A JSON "null" deserializes to null and is ignored rather than passed on.
			var bookmark = JsonConvert.DeserializeObject<JalsalixBookmark>(jsonBookmark);
			if (bookmark != null)
			{
				BookmarkManager.AddBookmark(bookmark, false);
			}
		}

		public void DeleteBookmark(string id)
		{
			BookmarkManager.RemoveBookmark(id);
		}

		public void DeleteBookmarksByPrefix(string prefix)
		{
			// The argument is a comma-separated list. Empty and whitespace-only parts are dropped,
			// but parts are not trimmed. Example: "cite_, ,toa_" clears "cite_" and "toa_", while
			// "cite_, toa_" clears "cite_" and " toa_" with its leading space.
			var prefixes = prefix.Split(',').ToList();

			prefixes.RemoveAll(p => string.IsNullOrWhiteSpace(p));

			foreach (var prefixStr in prefixes)
			{
				BookmarkManager.ClearBookmarksWithPrefix(prefixStr);
			}
		}

		public void AddBookmarks(string jsonBookmarkList)
		{
			// Null JSON input returns without logging; otherwise each bookmark is added
			// independently of the others.
			var bookmarkList = JsonConvert.DeserializeObject<IList<JalsalixBookmark>>(jsonBookmarkList);
			if (bookmarkList == null)
			{
				return;
			}

			// Log the bookmark list we're about to insert
			StringBuilder sb = new StringBuilder();
			sb.Append(DocumentBookmark.JalsalixBookmark.Format(null, true));
			foreach(var bookmark in bookmarkList)
			{
				sb.Append(DocumentBookmark.JalsalixBookmark.Format(bookmark));
				// A failing bookmark is logged as a warning with its details and the loop
				// continues, so one bad entry does not stop the rest. The debug log still lists
				// it.
				try
				{
					BookmarkManager.AddBookmark(bookmark, false);
				}
				catch (Exception Ex)
				{
					StringBuilder msg = new StringBuilder();
					msg.AppendLine("An Error occurred while adding this bookmark.");
					msg.Append(DocumentBookmark.JalsalixBookmark.Format(bookmark, true));
					LoggerFactory.GetLogger().LogWarn("Jalsalix.DocumentShim.AddBookmarks", msg.ToString(), Ex);
				}
				
			}
			LoggerFactory.GetLogger().LogDebug("Jalsalix.DocumentShim.AddBookmarks", sb.ToString());
		}

		public void MoveCursorAfterParagraph(int paragraphIndex)
		{
			try
			{
				// Any failure is logged and rethrown to the caller.
				this.DomOperations.SetCursorAfterParagraph(paragraphIndex);
			}
			catch (Exception ex)
			{
				LoggerFactory.GetLogger().LogError(ex.Message, ex);
				throw ex;
			}
		}

		public string SelectText(string textToFind)
		{
			// The second argument is always null here, and the found result is serialized as
			// returned.
			return JsonConvert.SerializeObject(this.DomOperations.SelectText(textToFind, null));
		}

		public void CollapseSelection()
		{
			this.DomOperations.CollapseSelection();
		}

		public void SetToaCategories(string categories)
		{
			// Input maps each category name to a 1-based position written as a string. For
			// example, {"Cases":"1","Statutes":"2"} gives ["Cases","Statutes"]. Positions must run
			// from 1 to the entry count, and any non-numeric value throws ArgumentException.
			var categoryDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(categories);

			var indexedCategories = new string[categoryDictionary.Count];

			foreach (var key in categoryDictionary.Keys.ToList())
			{
				int categoryTagNumber = -1;
				if (int.TryParse(categoryDictionary[key], out categoryTagNumber))
				{
					indexedCategories[categoryTagNumber - 1] = key;
				}
				else
				{
					throw new ArgumentException("Must be in the form of <category, categoryIndex>");
				}
			}

			DomOperations.SetToaCategories(indexedCategories);
		}

		/// <summary>
		/// Creates a TOA entry for the current selection. A bookmark id derived from the workflow
		/// id is placed at the selection, then moved to the full citation range returned by the TOA
		/// manager. Errors are logged and rethrown, so the closing log line is written only on
		/// success.
		/// </summary>
		public void InsertTOA(string toaModel)
		{
			LoggerFactory.GetLogger().LogInfo("DocumentShim.InsertTOA_Start","");
			try
			{
				var model = JsonConvert.DeserializeObject<Toa>(toaModel);
				// One bookmark per workflow: the TOA prefix followed by the workflow id gives the
				// id used both for creation and for the later lookup.
				string bookmarkId = Constants.ToaBookmarkIdPrefix + model.WorkflowId;

				model.Id = bookmarkId;

				var selection = DomOperations.GetRangeForSelection(false);

				var toaIds = new List<string>();

				// Only bookmark ids starting with the citation prefix count; other bookmarks in
				// the selection are ignored.
				if (selection.BookmarkIds != null && selection.BookmarkIds.Any())
				{
					toaIds.AddRange(selection.BookmarkIds.Where(x => x.StartsWith(Constants.CitationBookmarkIdPrefix)).ToList());
				}

				JalsalixBookmark citeToaBookmark = null;

				if (toaIds.Any())
				{
					// The earliest-starting citation bookmark in the selection range is kept,
					// found by a linear scan for the smallest Range.Start.
					var toaBookmarks = DomOperations.GetBookmarksInRange(selection).Where(x => x.Id.StartsWith(Constants.CitationBookmarkIdPrefix));

					citeToaBookmark = toaBookmarks.First();

					foreach (var toaBookmark in toaBookmarks)
					{
						if (toaBookmark.Range.Start < citeToaBookmark.Range.Start)
						{
							citeToaBookmark = toaBookmark;
						}
					}

					// If the nugget (highlighted word or passage) includes toa
					// we need to mark the nugget as just whatever is not within the
					// citation part.
					if ((selection.Start >= citeToaBookmark.Range.Start) && (selection.Start <= citeToaBookmark.Range.End))
					{
						// Example: a citation spans 100–140 and the selection spans 120–160. The
						// selection collapses to 100–100, an empty point at the citation's start.
						selection.Start = citeToaBookmark.Range.Start; 
						selection.End = citeToaBookmark.Range.Start;
					}
				}
				
				// The bookmark is created at the adjusted selection first and then read back. The
				// TOA manager receives that same selection and the earliest citation bookmark.
				BookmarkManager.AddBookmark(bookmarkId, selection.Start, selection.End, selection.Location, selection.LocationIndex);

				var bookmark = BookmarkManager.GetBookmark(bookmarkId);
				
				var fullCitation = this.TableOfAuthoritiesManager.Add(model, selection, citeToaBookmark);

				// The bookmark then moves to the full citation range the manager reports, and Text
				// is set to null before it is saved.
				bookmark.Range.Start = fullCitation.Start;
				bookmark.Range.End = fullCitation.End;
				bookmark.Range.Text = null;

				// The bookmark is updated if the document already has one with that id, and added
				// otherwise.
				if (DomOperations.BookmarkExists(bookmark.Id))
				{
					BookmarkManager.UpdateBookmark(bookmark);
				}
				else
				{
					BookmarkManager.AddBookmark(bookmark, true);
				}
			}
			catch (Exception ex)
			{
				LoggerFactory.GetLogger().LogError("An exception occured trying to insert TOA", ex);
				throw;
			}
			LoggerFactory.GetLogger().LogInfo("DocumentShim.InsertTOA_End","Completed");

		}

		public void SendText(string textToSend)
		{
			DomOperations.SendText(textToSend);
		}

		public void Paste(JalsalixPasteFormat pasteFormat, bool clearClipboard)
		{
			DomOperations.Paste(pasteFormat, clearClipboard);
		}

		public void ShowEmptyToolbarIfViewingPaneIsVisible()
		{
			DomOperations.ShowEmptyToolbarIfViewingPaneIsVisible();
		}

		public void HideEmptyToolbarIfViewingPaneIsVisible()
		{
			DomOperations.HideEmptyToolbarIfViewingPaneIsVisible();
		}

		/// <summary>
		/// The link's own range and URL are passed through; failures are logged and rethrown.
		/// </summary>
		public void InsertLink(string jalsalixLink)
		{
            try
            {
                var link = JsonConvert.DeserializeObject<JalsalixLink>(jalsalixLink);
                HyperLink.AddHyperLink(link.Range, link.Url);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError(ex.Message, ex);
                throw ex;
            }
        }

		[Obsolete("This method is deprecated, please use InsertFlagsAndLinks")]
		public void InsertLinks(string jalsalixLinks)
		{
            try
            {
                var linksObject = JsonConvert.DeserializeObject<List<JalsalixLink>>(jalsalixLinks);

                this.HyperlinkManager.InsertLinks(linksObject);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError(ex.Message, ex);
                throw ex;
            }
        }

		public void InsertLinkedImages(string images)
        {
            var imageList = JsonConvert.DeserializeObject<List<LinkedImage>>(images);
            // Images are inserted at their own bookmarks in list order. There is no catch here, so
            // one failure stops the remaining insertions.
            foreach (var image in imageList)
            {
                DomOperations.InsertLinkedImage(image.Bookmark, image.ImageUrl, image.LinkUrl, image.Tooltip);
            }
        } 

		public void InsertFlagsAndLinks(string flagLinkPairs) 
		{
			var flagLinkPairObjects = JsonConvert.DeserializeObject<List<FlagLinkPair>>(flagLinkPairs);

			if (flagLinkPairs != null)
			{
                // The insertion runs as a task, and this method returns once the task has started.
                // The options are fixed here as false, true and false. Progress can be read
                // through GetTaskStatus.
                flagsLinksTask = this.HyperlinkManager.InsertFlagsAndLinks(flagLinkPairObjects, false, true, false);

				// just for logging the status
				flagsLinksTask.ContinueWith(
                    t =>
                    {
                        // On fault, the aggregate exception is logged once and then each inner
                        // exception separately. Success and cancellation produce no log entry.
                        if (t.IsFaulted)
                        {
                            LoggerFactory.GetLogger().LogError("Error in InsertFlagsAndLinks", t.Exception);
                            foreach (var ex in t.Exception.InnerExceptions)
                            {
                                LoggerFactory.GetLogger().LogError("Additional error information for InsertFlagsAndLinks", ex);
                            }
                        }
                    });
			}
		}

        /// <summary>
        /// Reports the status of whichever insertion task was started last. Call it only after one
        /// of the insert methods has run, because the field starts unset.
        /// </summary>
        public string GetTaskStatus()
		{
			return flagsLinksTask.Status.ToString();
		}

        /// <summary>
        /// Follows the same pattern as InsertFlagsAndLinks, but the spacing, underline and
        /// flag-style options come from the caller.
        /// </summary>
        public void InsertMultipleFlagsAndALink (string flagsLinkData, bool insertSpaceAfterFlag, bool keepUnderline, bool useNewUKFlags = false)
        {
            var jflagsLinkData = JsonConvert.DeserializeObject<List<FlagsLinkData>>(flagsLinkData);

            if (flagsLinkData != null)
            {
                flagsLinksTask = this.HyperlinkManager.InsertMultipleFlagsAndALink(jflagsLinkData, insertSpaceAfterFlag, keepUnderline, useNewUKFlags);

                // just for logging the status
                flagsLinksTask.ContinueWith(
                    t =>
                    {
                        if (t.IsFaulted)
                        {
                            LoggerFactory.GetLogger().LogError("Error in InsertMultipleFlagsAndALink", t.Exception);
                            foreach (var ex in t.Exception.InnerExceptions)
                            {
                                LoggerFactory.GetLogger().LogError("Additional error information for InsertMultipleFlagsAndALink", ex);
                            }
                        }
                    });
            }          
        }

        /// <summary>
        /// Like InsertFlagsAndLinks, but it passes the caller's spacing, underline and flag options
        /// instead of the fixed false, true and false.
        /// </summary>
        public void ReplaceInsertFlagsAndLinks2(string flagLinkPairs, bool insertSpaceAfterFlag, bool keepUnderline = true, bool useNewUKFlags = false)
        {
            var flagLinkPairObjects = JsonConvert.DeserializeObject<List<FlagLinkPair>>(flagLinkPairs);

            if (flagLinkPairs != null)
            {
                flagsLinksTask = this.HyperlinkManager.InsertFlagsAndLinks(flagLinkPairObjects, insertSpaceAfterFlag, keepUnderline, useNewUKFlags);

                // just for logging the status
                flagsLinksTask.ContinueWith(
                    t =>
                    {
                        if (t.IsFaulted)
                        {
                            LoggerFactory.GetLogger().LogError("Error in InsertFlagsAndLinks", t.Exception);
                            foreach (var ex in t.Exception.InnerExceptions)
                            {
                                LoggerFactory.GetLogger().LogError("Additional error information for InsertFagsAndlInks", ex);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Delegates unchanged, so it runs with the fixed options of InsertFlagsAndLinks.
        /// </summary>
        public void ReplaceInsertFlagsAndLinks(string flagLinkPairs)
        {
            InsertFlagsAndLinks(flagLinkPairs);
        }

		public string GetTextHyperLinksByRegEx(string regEx, bool useFormattedText = false)
		{
			try
			{
				// Matching and formatting are left to the hyperlink manager; failures are logged
				// with their message and rethrown.
				var hyperlinks = this.HyperlinkManager.GetTextHyperLinksByRegEx(regEx, useFormattedText);
				return hyperlinks.ToJson();
			}
			catch (Exception ex)
			{
                LoggerFactory.GetLogger().LogError("Error in GetTextHyperLinksByRegEx : " + ex.Message, ex);
				throw;
			}           
		}

		public string GetLinkedImagesByRegEx(string regEx, string imageFilePath = "")
		{
			try
			{
				var linkedImages = this.DomOperations.GetLinkedImagesByRegEx(regEx, imageFilePath);
				return linkedImages.ToJson();
			}
			catch (Exception ex)
			{
                LoggerFactory.GetLogger().LogError("Error in GetLinkedImagesByRegEx : " + ex.Message, ex);
				throw;
			}
		}

		public string GetLinkedImages(string cobaltFlagRegEx, string legacyFlagRegEx, string kmRegEx, string imageFilePath, string otherNonLinkedImages)
		{
			try
			{
                // Three regex passes are concatenated in order. The extra list of non-linked
                // images applies only to the first pass, and a null or empty list argument becomes
                // a null list.
                List<string> otherNonLinkedImagesObject = null;
                if (!string.IsNullOrEmpty(otherNonLinkedImages))
                {
                    otherNonLinkedImagesObject = JsonConvert.DeserializeObject<List<string>>(otherNonLinkedImages);
                }
                var linkedImages = new List<LinkedImage>();
                linkedImages.AddRange(this.DomOperations.GetLinkedImagesByRegEx(cobaltFlagRegEx, imageFilePath, otherNonLinkedImagesObject));
                linkedImages.AddRange(this.DomOperations.GetLinkedImagesByRegEx(legacyFlagRegEx, imageFilePath));
                linkedImages.AddRange(this.DomOperations.GetLinkedImagesByRegEx(kmRegEx, imageFilePath));
                return linkedImages.ToJson();
			}
			catch (Exception ex)
			{
				LoggerFactory.GetLogger().LogError("Error in GetLinkedImages : " + ex.Message, ex);
				throw;
			}
		}

        public string GetTextLinksAndImagePairs(string linkRegEx, string flagRegEx, string imageFilePath, string otherNonLinkedImages, bool useFormattedText = false)
        {
        	try
        	{             
                // Text links are gathered first and then handed to the DOM layer to be paired with
                // images matching flagRegEx.
                var textLinks = this.HyperlinkManager.GetTextHyperLinksByRegEx(linkRegEx, useFormattedText);
                              
                List<string> otherNonLinkedImagesObject = null;
                if (!string.IsNullOrEmpty(otherNonLinkedImages))
                {
                	otherNonLinkedImagesObject = JsonConvert.DeserializeObject<List<string>>(otherNonLinkedImages);
                }
        		var imageLinkPairs = DomOperations.GetLinkedImagesAndMatchWithTextLinks(textLinks, flagRegEx, imageFilePath, otherNonLinkedImagesObject);
                return imageLinkPairs.ToJson();
        	}
        	catch (Exception ex)
        	{
                LoggerFactory.GetLogger().LogError("Error in GetTextLinksAndImagePairs : " + ex.Message, ex);
        		throw;
        	}
        }

		public string DeleteTextHyperLinksByRegEx(string regEx, bool keepUnderline = false)
		{
			try
			{
				var hyperlinks = this.HyperlinkManager.DeleteTextHyperLinksByRegEx(regEx, keepUnderline);
				return hyperlinks.ToJson();
			}
			catch (Exception ex)
			{
				LoggerFactory.GetLogger().LogError("Error in DeleteTextHyperLinksByRegEx: " + ex.Message,ex);
				throw;
			}
		}

		public string DeleteTextHyperLinksByRange(string inputRange)
		{
			try
			{
				JalsalixRange range = JsonConvert.DeserializeObject<JalsalixRange>(inputRange);

				var hyperlink = this.HyperlinkManager.DeleteTextHyperLinksByRange(range);
				// The single result is serialized with JsonConvert exactly as the hyperlink
				// manager returns it.
				return JsonConvert.SerializeObject(hyperlink);
			}
			catch (Exception ex)
			{
				LoggerFactory.GetLogger().LogError("Error in DeleteTextHyperLinksByRange: " + ex.Message, ex);
				throw;
			}
		}

        public string DeleteLinkedImagesByRange(string inputRange)
        {
            try
            {
                var range = JsonConvert.DeserializeObject<JalsalixRange>(inputRange);

                var deletedImage = this.DomOperations.DeleteLinkedImagesByRange(range);
                return JsonConvert.SerializeObject(deletedImage);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("Error in DeleteLinkedImagesByRange: " + ex.Message, ex);
                throw;
            }
        }

        public void DeleteNonLinkedImages(string imagesList)
        {
            // The raw list is logged before parsing, and empty input is passed on as a null list.
            LoggerFactory.GetLogger().LogInfo("DocumentShim.DeleteNonLinkedImages", "images: " + imagesList);
            try
            {
                List<string> otherNonLinkedImagesObject = null;
                if (!string.IsNullOrEmpty(imagesList))
                {
                    otherNonLinkedImagesObject = JsonConvert.DeserializeObject<List<string>>(imagesList);
                }

                this.DomOperations.DeleteNonLinkedImages(otherNonLinkedImagesObject);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("Error in DeleteLinkedImagesByRange: " + ex.Message, ex);
                throw;
            }
        }

        public void DeleteLinkedImagesByRegEx(string regEx, string imageFilePath="")
        {
            try
            {
                this.DomOperations.DeleteLinkedImagesByRegEx(regEx, imageFilePath);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("Error in DeleteLinkedImagesByRegEx: " + ex.Message, ex);
                throw;
            }
        }

	    public void DeleteLinkedImages(string cobaltFlagRegEx, string legacyFlagRegEx, string kmRegEx, string imageFilePath, string otherNonLinkedImagesToDelete)
	    {
	        try
	        {
                List<string> otherNonLinkedImagesObject = null;
                if (!string.IsNullOrEmpty(otherNonLinkedImagesToDelete))
                {
                    otherNonLinkedImagesObject = JsonConvert.DeserializeObject<List<string>>(otherNonLinkedImagesToDelete);
                }
	            // Only the first pattern goes through DeleteLinkedImagesByRegEx with the extra
	            // image list. The other two patterns are removed through DeleteLegacyFlags.
	            this.DomOperations.DeleteLinkedImagesByRegEx(cobaltFlagRegEx, imageFilePath, otherNonLinkedImagesObject);
	            this.DomOperations.DeleteLegacyFlags(legacyFlagRegEx, imageFilePath);
	            this.DomOperations.DeleteLegacyFlags(kmRegEx, imageFilePath);
	        }
	        catch (Exception ex)
	        {
	            LoggerFactory.GetLogger().LogError("Error in DeleteLinkedImagesByRegEx: " + ex.Message, ex);
	            throw;
	        }
	    }

		public void DeleteLegacyFlags(string regEx, string imageFilePath = "")
		{
            DomOperations.DeleteLegacyFlags(regEx, imageFilePath);
		}

		public void DeleteLegacyLinks(string regEx, bool keepUnderline = false)
		{
			this.HyperlinkManager.DeleteLegacyLinks(regEx, keepUnderline);
		}

		/// <summary>
		/// A TOA counts as present if any bookmark carries the TOA prefix, or any content control's
		/// tag starts with it, compared case-insensitively. The check also cleans up: when no such
		/// content control exists and every TOA bookmark is blank, RemoveTOA runs and false is
		/// returned.
		/// </summary>
		public bool DoesToaExist()
		{
			LoggerFactory.GetLogger().LogInfo("DocumentShim.DoesToaExist_Start","");
            var toaBookmarks = BookmarkManager.GetBookmarksByPrefix(Constants.ToaBookmarkIdPrefix).ToList();
            
            bool contentControlExists = false;
            var contentControls = this.DomOperations.GetContentControls();
            if (contentControls != null)
            {
                contentControlExists = contentControls.Any(x => x.Tag != null &&
                    x.Tag.StartsWith(Constants.ToaBookmarkIdPrefix, StringComparison.InvariantCultureIgnoreCase));
            }

            bool toaExists = (toaBookmarks != null && toaBookmarks.Any()) || contentControlExists;
			LoggerFactory.GetLogger().LogDebug("DocumentShim.DoesToaExist", "TOA bookmark exists: " + toaExists.ToString());
            if (!contentControlExists)
            {
                // All is true for an empty list, so RemoveTOA still runs when there are no TOA
                // bookmarks and no TOA content control. Texts such as " " or "" count as blank.
                if (toaBookmarks.All(bookmark => string.IsNullOrWhiteSpace(bookmark.Range.Text)))
				{
					LoggerFactory.GetLogger().LogDebug("DocumentShim.DoesToaExist", "TOA bookmark text is empty");
					this.RemoveTOA();
					LoggerFactory.GetLogger().LogDebug("DocumentShim.DoesToaExist", "TOA bookmark removed");
					toaExists = false;
				}
            }

			LoggerFactory.GetLogger().LogInfo("DocumentShim.DoesToaExist_End","toaExists: " + toaExists.ToString());
            return toaExists;
		}

		public void RemoveTOA()
		{
            // Order matters here. The TOA content control between the start and end marks is first
            // turned into a prefixed bookmark, so the bookmark pass below clears it too. Page
            // number bookmarks and the manager's own TOA state are removed last.
            this.DomOperations.ReplaceContentControlRangeWithBookmark(
                Constants.ToaMarkStart,
                Constants.ToaMarkEnd,
                Constants.ToaBookmarkIdPrefix);

            var bookmarks = BookmarkManager.GetBookmarksByPrefix(Constants.ToaBookmarkIdPrefix);

            foreach (var b in bookmarks)
            {
                // The text is emptied and saved before the bookmark is re-read, so the newline
                // check sees the range after the text is gone. The bookmark itself is deleted
                // last.
                b.Range.Text = string.Empty;
                BookmarkManager.UpdateBookmark(b);
                var bookmark = BookmarkManager.GetBookmark(b.Id);
                if (bookmark.Range != null)
                {
                    this.DomOperations.RemoveNewlineBeforeRange(bookmark.Range);
                }
                BookmarkManager.RemoveBookmark(b.Id);
            }

            BookmarkManager.ClearBookmarksWithPrefix(Constants.PageNumberBookmarkIdPrefix);

            this.TableOfAuthoritiesManager.Remove();
		}

		public void RemoveFields(string bookmarkIds, string type)
		{
			try
			{
				// Ids arrive as a JSON string array, and the type string is forwarded to the DOM
				// layer as given.
				var ids = JsonConvert.DeserializeObject<List<string>>(bookmarkIds);
				this.DomOperations.RemoveFields(ids, type);
			}
			catch (Exception ex)
			{
				LoggerFactory.GetLogger().LogError("Error in RemoveFields: " + ex.Message, ex);
				throw;
			}
		}

		public void RemoveSpecificToaTags(string toaTags)
		{
			try
			{
				// only remove the toa tags that are provided and not all for the document
				List<ToaTag> tags = new List<ToaTag>();
				// Null or empty input returns at once without touching the manager.
				if (string.IsNullOrEmpty(toaTags))
				{
					return;
				}

				tags = JsonConvert.DeserializeObject<List<ToaTag>>(toaTags);
				
				this.TableOfAuthoritiesManager.RemoveSpecificToaTags(tags);
				
			}
			catch (Exception ex)
			{
                LoggerFactory.GetLogger().LogError("Error in RemoveToaTags: " + ex.Message,ex);
				throw;
			}
		}

		public void RemoveToaTags()
		{
			try
			{
				this.TableOfAuthoritiesManager.RemoveToaTags();
			}
			catch (Exception ex)
			{
				LoggerFactory.GetLogger().LogError("Error in RemoveToaTags: " + ex.Message,ex);
				throw;
			}
		}

		public object ShowBrowserDialog(string argumentsJson)
		{
			var arguments = JsonConvert.DeserializeObject<BrowserDialogArguments>(argumentsJson);
			// The shim passes itself to the host along with the title, URL, modal and topmost
			// flags and the open arguments, and returns whatever the host returns.
			return HostOperations.ShowBrowserDialog(this, arguments.Title, arguments.Url, arguments.IsModal, arguments.TopMost, arguments.OpenArguments);
		}

		public void OpenBrowserWindow(string url) 
        {
            HostOperations.OpenBrowserWindow(url);
		}

        public string GetFilePath()
        {
            return DomOperations.GetDocumentFilePath();
        }

        public long GetFileSize()
        {
            return DomOperations.GetDocumentFileSize();
        }

        public string GetContentBase64String()
        {
            return DomOperations.GetDocumentContentBase64String();
		}

		public int ShowSaveAsDialog()
        {
            return DomOperations.ShowSaveAsDialog();
        }

        public bool IsDocumentSaved() 
        {
            return DomOperations.IsDocumentSaved();
        }

        public void Save() 
        {
            DomOperations.Save();
        }

        public string GetNewGuid() 
        {
            // A fresh random GUID in the default hyphenated form, 36 characters long.
            return Guid.NewGuid().ToString();
        }

        public void Open(string docPath, bool asUnsaved = true) 
        {
            // The document is opened with conversion confirmation on and read-only off; asUnsaved
            // defaults to true.
            var confirmConversions = true;
            var readOnly = false;
            DomOperations.OpenDocument(docPath,confirmConversions,readOnly,asUnsaved);
        }

        public int GetNumOpenDocs() 
        {
            return DomOperations.GetNumOpenDocs();
        }

        public int GetCurrentDocNum() 
        {
            return DomOperations.GetCurrentDocNum();
        }

        public void SwitchDoc(int docNumToSwitchTo)
        {
            DomOperations.SwitchDoc(docNumToSwitchTo);
		}

		public bool DoesDocumentHasContent()
		{
			var range = DomOperations.GetBody();
			// Carriage returns are stripped before the emptiness test, so a body holding only
			// paragraph marks such as "\r\r" counts as having no content. Null text is treated as
			// empty.
			range.Text = (!string.IsNullOrEmpty(range.Text)) ? range.Text.Replace("\r", "") : "";
			return !string.IsNullOrEmpty(range.Text);
		}
	}
}
