/*
 * Serves the program's interface texts from an in-memory table of name-to-text pairs, filled from
 * a per-culture XML file in a Languages folder beside the executable. The first property read goes
 * through ResourceManager.GetString, which creates the table, takes the culture from the registry
 * value "Locale" (or "en-us" when none is saved) and calls Load; after that each read is a plain
 * table lookup. A key absent from the table comes back as its own name, so a missing or partial
 * language file shows key names instead of failing. ChangeLanguage either opens a web page or
 * stores a new culture in the registry and offers a restart, because the table is loaded only once
 * per process.
 */
namespace TorreNex {

    using System;


    /// <summary>
    /// The two static fields are the only state. Load writes both, GetString creates the table and
    /// reads from it, and each property is a one-line lookup keyed by its own name.
    /// </summary>
    internal class Resource {

        /// <summary>
        /// Null until the first GetString call creates it. Keys are the name attributes of
        /// root/data elements and values are their text. Load clears it before refilling, so it
        /// must already exist when Load runs; GetString creates it just before its own call to
        /// Load.
        /// </summary>
        internal static global::System.Collections.Hashtable resource = null;
        /// <summary>
        /// Null until Load first runs, then the culture of the last Load call, set even when the
        /// file turns out to be missing. Each property passes it to GetString, so the very first
        /// property read passes null, because the argument is evaluated before GetString triggers
        /// Load.
        /// </summary>
        internal static global::System.Globalization.CultureInfo resourceCulture = null;

        /// <summary>
        /// Replaces the table contents with the texts from Languages\Resource.&lt;culture&gt;.xml
        /// next to the executable, the culture in lower case. Returns false and leaves the table
        /// untouched when that file does not exist. For example, "en-US" reads
        /// Languages\Resource.en-us.xml.
        /// </summary>
        internal static bool Load(string culture) {
            // CreateSpecificCulture throws an ArgumentException-derived exception for a name it
            // does not recognise, so a bad stored locale stops Load here, before the file check.
            // For a neutral name such as "de" it returns a specific culture, but the file name
            // below still uses the string exactly as passed.
            resourceCulture = global::System.Globalization.CultureInfo.CreateSpecificCulture(culture);
            // The culture goes into the file name in lower case, so the menu item names
            // (CultureInfo.Name, "en-US") and the default "en-us" both find the listed file.
            string filename = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\Languages\\Resource." + culture.ToLowerInvariant() + ".xml";
            // When the file is missing, false is returned before Clear, so the previous texts stay
            // in the table. On the first call from GetString that table is still empty, and every
            // property then returns its own key name.
            if (System.IO.File.Exists(filename) && (resourceCulture != null)) {
                // Clearing first makes Load a full replacement: keys that exist only in the
                // previously loaded file do not survive into the new set.
                resource.Clear();
                // XPathDocument reads the whole file into a read-only tree. Malformed XML throws
                // here, after the table has already been cleared, which leaves it empty.
                System.Xml.XPath.XPathDocument doc = new System.Xml.XPath.XPathDocument(filename);
                System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator();
                // Selects only data elements that are direct children of a document element named
                // root. A file with a different root element name matches nothing, so Load returns
                // true with an empty table.
                System.Xml.XPath.XPathNodeIterator iter = nav.Select("root/data");                    
                while (iter.MoveNext()) {
                    // GetAttribute returns an empty string when the element has no name attribute,
                    // so such an entry is stored under the empty key. A second such entry would
                    // then collide with it.
                    string key = iter.Current.GetAttribute("name", string.Empty);
                    // TypedValue on this schema-less document gives the element's string value:
                    // the text inside it, including text inside nested child elements.
                    string value = iter.Current.TypedValue as string;
                    // Hashtable.Add throws ArgumentException on a duplicate key. A name repeated
                    // in the file therefore aborts the load partway, leaving only the entries read
                    // before it in the table.
                    resource.Add(key, value);
                }
                // True means the table now holds exactly this file's entries.
                return true;
            } else
                return false;
        }

        /// <summary>
        /// Click handler for language menu items. The chosen culture is only written to the
        /// registry. The running process keeps its current table, because GetString loads only
        /// while the table is null, so the choice takes effect in the next process, after the
        /// optional restart.
        /// </summary>
        internal static void ChangeLanguage(Object sender, System.EventArgs e) {
            System.Windows.Forms.ToolStripMenuItem item = sender as System.Windows.Forms.ToolStripMenuItem;
            if (sender != null) {
                // One item in the same menu opens a web page instead of switching language. It is
                // recognised by an exact, case-sensitive comparison of its displayed text with the
                // current translation of MenuMoreOnLine, so that item's Text must come from the
                // same property.
                if (item.Text == Resource.MenuMoreOnLine) {
                    // Utils.GetDefaultBrowserPath supplies the program to start, and the page
                    // address is passed as its argument. Nothing is written to the registry on
                    // this branch.
                    System.Diagnostics.Process.Start(Utils.GetDefaultBrowserPath(), "http://photo-tiles.example/?c=TabDownload");
                } else {
                    // The item's Name is used as the culture string. For example, a Name of
                    // "de-DE" is stored and later loads Languages\Resource.de-de.xml.
                    string locale = item.Name;
                    // Written before the restart question, so the choice is kept even when the
                    // user answers No, and the next start picks it up.
                    RegistryUtils.Write("Locale", locale);
                    // Both texts come from the table that is still loaded, so the question appears
                    // in the old language. Only Yes restarts; No leaves the program running in the
                    // old language until it is next started.
                    if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(Resource.ApplicationRestart, Resource.TorreNex, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question))
                        System.Windows.Forms.Application.Restart();
                }
            }
        }

        /// <summary>
        /// Private nested lookup used by every property. It owns the lazy creation and the first
        /// load of the shared table.
        /// </summary>
        private class ResourceManager {
            /// <summary>
            /// Returns the table entry for key, loading the table on first use. Worked case: with
            /// no saved Locale and no Languages\Resource.en-us.xml, the first call creates an empty
            /// table, Load returns false, and GetString("Cancel") returns "Cancel". With that file
            /// present and holding a data element named Cancel, it returns that element's text.
            /// </summary>
            internal static string GetString(string key, global::System.Globalization.CultureInfo ci) {
                // Once the table is non-null it is never reloaded here. That holds even when Load
                // found no file or threw partway, so a failed first load is not retried on later
                // calls.
                if (Resource.resource == null) {
                    Resource.resource = new global::System.Collections.Hashtable();
                    // An empty or null value from the registry counts as no saved choice.
                    string Locale = RegistryUtils.Read("Locale");
                    if (string.IsNullOrEmpty(Locale))
                        Locale = "en-us";
                    // The boolean result is not checked; a missing file simply leaves the table
                    // empty. An exception thrown by Load reaches whichever property was being
                    // read.
                    Load(Locale);
                }
                // An entry whose stored value is null returns null rather than the key, because
                // ContainsKey still finds it.
                if (Resource.resource.ContainsKey(key))
                    return Resource.resource[key] as string;
                else
                    return key;
            }
        }

        /// <summary>
        /// Each property passes its own name as the key, so the data element's name attribute must
        /// match the property name exactly. Hashtable string keys compare case-sensitively, and a
        /// mismatch shows the name itself, here "Abort".
        /// </summary>
        internal static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        internal static string AboutTorreNex {
            get {
                return ResourceManager.GetString("AboutTorreNex", resourceCulture);
            }
        }
        internal static string ActualSize {
            get {
                return ResourceManager.GetString("ActualSize", resourceCulture);
            }
        }
        internal static string AddThumb {
            get {
                return ResourceManager.GetString("AddThumb", resourceCulture);
            }
        }
        internal static string AllRightsReserved {
            get {
                return ResourceManager.GetString("AllRightsReserved", resourceCulture);
            }
        }
        /// <summary>
        /// ChangeLanguage shows this text as its restart question, in the language that was loaded
        /// before the switch.
        /// </summary>
        internal static string ApplicationRestart {
            get {
                return ResourceManager.GetString("ApplicationRestart", resourceCulture);
            }
        }
        internal static string Arrange {
            get {
                return ResourceManager.GetString("Arrange", resourceCulture);
            }
        }
        internal static string AskFlickrAPIKey {
            get {
                return ResourceManager.GetString("AskFlickrAPIKey", resourceCulture);
            }
        }
        internal static string AskPhotobucketAPIKey {
            get {
                return ResourceManager.GetString("AskPhotobucketAPIKey", resourceCulture);
            }
        }
        internal static string AskRemoveThumbs {
            get {
                return ResourceManager.GetString("AskRemoveThumbs", resourceCulture);
            }
        }
        internal static string BottomToTop {
            get {
                return ResourceManager.GetString("BottomToTop", resourceCulture);
            }
        }
        internal static string BuildingAutoArranged {
            get {
                return ResourceManager.GetString("BuildingAutoArranged", resourceCulture);
            }
        }
        internal static string BuildingCollage {
            get {
                return ResourceManager.GetString("BuildingCollage", resourceCulture);
            }
        }
        internal static string BuildingMosaic {
            get {
                return ResourceManager.GetString("BuildingMosaic", resourceCulture);
            }
        }
        internal static string BuildOptions {
            get {
                return ResourceManager.GetString("BuildOptions", resourceCulture);
            }
        }
        internal static string ButtonMasterImage {
            get {
                return ResourceManager.GetString("ButtonMasterImage", resourceCulture);
            }
        }
        internal static string ButtonResize {
            get {
                return ResourceManager.GetString("ButtonResize", resourceCulture);
            }
        }
        internal static string ButtonScaleToFit {
            get {
                return ResourceManager.GetString("ButtonScaleToFit", resourceCulture);
            }
        }
        internal static string ButtonTargetImage {
            get {
                return ResourceManager.GetString("ButtonTargetImage", resourceCulture);
            }
        }
        internal static string CacheSize {
            get {
                return ResourceManager.GetString("CacheSize", resourceCulture);
            }
        }
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        internal static string CantDisplayImage {
            get {
                return ResourceManager.GetString("CantDisplayImage", resourceCulture);
            }
        }
        internal static string CantLoadFilter {
            get {
                return ResourceManager.GetString("CantLoadFilter", resourceCulture);
            }
        }
        internal static string ChooseLayout {
            get {
                return ResourceManager.GetString("ChooseLayout", resourceCulture);
            }
        }
        internal static string ClearCache {
            get {
                return ResourceManager.GetString("ClearCache", resourceCulture);
            }
        }
        internal static string ColumnMatrix {
            get {
                return ResourceManager.GetString("ColumnMatrix", resourceCulture);
            }
        }
        internal static string ConnectToInternet {
            get {
                return ResourceManager.GetString("ConnectToInternet", resourceCulture);
            }
        }
        internal static string CopyrightBlob {
            get {
                return ResourceManager.GetString("CopyrightBlob", resourceCulture);
            }
        }
        internal static string CopyrightYear {
            get {
                return ResourceManager.GetString("CopyrightYear", resourceCulture);
            }
        }
        internal static string CountImages {
            get {
                return ResourceManager.GetString("CountImages", resourceCulture);
            }
        }
        internal static string Crop {
            get {
                return ResourceManager.GetString("Crop", resourceCulture);
            }
        }
        internal static string DownloadImageSize {
            get {
                return ResourceManager.GetString("DownloadImageSize", resourceCulture);
            }
        }
        internal static string Downloading {
            get {
                return ResourceManager.GetString("Downloading", resourceCulture);
            }
        }
        internal static string DownloadingFlickr {
            get {
                return ResourceManager.GetString("DownloadingFlickr", resourceCulture);
            }
        }
        internal static string DownloadingPhotoB {
            get {
                return ResourceManager.GetString("DownloadingPhotoB", resourceCulture);
            }
        }
        internal static string DownloadingWeb {
            get {
                return ResourceManager.GetString("DownloadingWeb", resourceCulture);
            }
        }
        internal static string EmailHelpAndSupport {
            get {
                return ResourceManager.GetString("EmailHelpAndSupport", resourceCulture);
            }
        }
        internal static string Error2LargeImage {
            get {
                return ResourceManager.GetString("Error2LargeImage", resourceCulture);
            }
        }
        internal static string ErrorCantBuildColLibEmpty {
            get {
                return ResourceManager.GetString("ErrorCantBuildColLibEmpty", resourceCulture);
            }
        }
        internal static string ErrorFailed2CreateBitmap {
            get {
                return ResourceManager.GetString("ErrorFailed2CreateBitmap", resourceCulture);
            }
        }
        internal static string ErrorFailedToDownload {
            get {
                return ResourceManager.GetString("ErrorFailedToDownload", resourceCulture);
            }
        }
        internal static string EstimatedRemaing1Min {
            get {
                return ResourceManager.GetString("EstimatedRemaing1Min", resourceCulture);
            }
        }
        internal static string EstimatedRemaingMinutes {
            get {
                return ResourceManager.GetString("EstimatedRemaingMinutes", resourceCulture);
            }
        }
        internal static string EstimatedRemaingSeconds {
            get {
                return ResourceManager.GetString("EstimatedRemaingSeconds", resourceCulture);
            }
        }
        internal static string ExamineCache {
            get {
                return ResourceManager.GetString("ExamineCache", resourceCulture);
            }
        }
        internal static string FaildLoadImage {
            get {
                return ResourceManager.GetString("FaildLoadImage", resourceCulture);
            }
        }
        internal static string FindByTags {
            get {
                return ResourceManager.GetString("FindByTags", resourceCulture);
            }
        }
        internal static string Fit {
            get {
                return ResourceManager.GetString("Fit", resourceCulture);
            }
        }
        internal static string FlashOpenZoom {
            get {
                return ResourceManager.GetString("FlashOpenZoom", resourceCulture);
            }
        }
        internal static string FlickrAPIKey {
            get {
                return ResourceManager.GetString("FlickrAPIKey", resourceCulture);
            }
        }
        internal static string FlickrImagesLoaded {
            get {
                return ResourceManager.GetString("FlickrImagesLoaded", resourceCulture);
            }
        }
        internal static string FoundDuplicates {
            get {
                return ResourceManager.GetString("FoundDuplicates", resourceCulture);
            }
        }
        internal static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        internal static string GetGroupImages {
            get {
                return ResourceManager.GetString("GetGroupImages", resourceCulture);
            }
        }
        internal static string GetUserAlbumImages {
            get {
                return ResourceManager.GetString("GetUserAlbumImages", resourceCulture);
            }
        }
        internal static string GetUserImages {
            get {
                return ResourceManager.GetString("GetUserImages", resourceCulture);
            }
        }
        internal static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        internal static string GroupNotFound {
            get {
                return ResourceManager.GetString("GroupNotFound", resourceCulture);
            }
        }
        internal static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        internal static string HelpAndSupport {
            get {
                return ResourceManager.GetString("HelpAndSupport", resourceCulture);
            }
        }
        internal static string Horizontal {
            get {
                return ResourceManager.GetString("Horizontal", resourceCulture);
            }
        }
        internal static string HueAndLightness {
            get {
                return ResourceManager.GetString("HueAndLightness", resourceCulture);
            }
        }
        internal static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        internal static string ImageExists {
            get {
                return ResourceManager.GetString("ImageExists", resourceCulture);
            }
        }
        internal static string ImageFiles {
            get {
                return ResourceManager.GetString("ImageFiles", resourceCulture);
            }
        }
        internal static string ImageHeight {
            get {
                return ResourceManager.GetString("ImageHeight", resourceCulture);
            }
        }
        internal static string ImageMap {
            get {
                return ResourceManager.GetString("ImageMap", resourceCulture);
            }
        }
        internal static string ImagesMissingDownload {
            get {
                return ResourceManager.GetString("ImagesMissingDownload", resourceCulture);
            }
        }
        internal static string ImagesNotProportional {
            get {
                return ResourceManager.GetString("ImagesNotProportional", resourceCulture);
            }
        }
        internal static string ImageWidth {
            get {
                return ResourceManager.GetString("ImageWidth", resourceCulture);
            }
        }
        internal static string InfoConnected {
            get {
                return ResourceManager.GetString("InfoConnected", resourceCulture);
            }
        }
        internal static string InfoConnecting {
            get {
                return ResourceManager.GetString("InfoConnecting", resourceCulture);
            }
        }
        internal static string InfoConnectingFlickr {
            get {
                return ResourceManager.GetString("InfoConnectingFlickr", resourceCulture);
            }
        }
        internal static string InfoConnectingPhotobucket {
            get {
                return ResourceManager.GetString("InfoConnectingPhotobucket", resourceCulture);
            }
        }
        internal static string Large {
            get {
                return ResourceManager.GetString("Large", resourceCulture);
            }
        }
        internal static string LeftToRight {
            get {
                return ResourceManager.GetString("LeftToRight", resourceCulture);
            }
        }
        internal static string LoadFlickr {
            get {
                return ResourceManager.GetString("LoadFlickr", resourceCulture);
            }
        }
        internal static string LoadMasterImage {
            get {
                return ResourceManager.GetString("LoadMasterImage", resourceCulture);
            }
        }
        internal static string LoadPhotobucket {
            get {
                return ResourceManager.GetString("LoadPhotobucket", resourceCulture);
            }
        }
        internal static string MagnifyingGlass {
            get {
                return ResourceManager.GetString("MagnifyingGlass", resourceCulture);
            }
        }
        internal static string MagnifyingGlassProperties {
            get {
                return ResourceManager.GetString("MagnifyingGlassProperties", resourceCulture);
            }
        }
        internal static string MasterImage {
            get {
                return ResourceManager.GetString("MasterImage", resourceCulture);
            }
        }
        internal static string Max100Images {
            get {
                return ResourceManager.GetString("Max100Images", resourceCulture);
            }
        }
        internal static string MaximumSize {
            get {
                return ResourceManager.GetString("MaximumSize", resourceCulture);
            }
        }
        internal static string Medium {
            get {
                return ResourceManager.GetString("Medium", resourceCulture);
            }
        }
        internal static string MenuAdd {
            get {
                return ResourceManager.GetString("MenuAdd", resourceCulture);
            }
        }
        internal static string MenuAddImageDirectory {
            get {
                return ResourceManager.GetString("MenuAddImageDirectory", resourceCulture);
            }
        }
        internal static string MenuAddSingleImage {
            get {
                return ResourceManager.GetString("MenuAddSingleImage", resourceCulture);
            }
        }
        internal static string MenuAutoArrange {
            get {
                return ResourceManager.GetString("MenuAutoArrange", resourceCulture);
            }
        }
        internal static string MenuErase {
            get {
                return ResourceManager.GetString("MenuErase", resourceCulture);
            }
        }
        internal static string MenuExit {
            get {
                return ResourceManager.GetString("MenuExit", resourceCulture);
            }
        }
        internal static string MenuFile {
            get {
                return ResourceManager.GetString("MenuFile", resourceCulture);
            }
        }
        internal static string MenuFilterPacks {
            get {
                return ResourceManager.GetString("MenuFilterPacks", resourceCulture);
            }
        }
        internal static string MenuFindDuplicates {
            get {
                return ResourceManager.GetString("MenuFindDuplicates", resourceCulture);
            }
        }
        internal static string MenuHelp {
            get {
                return ResourceManager.GetString("MenuHelp", resourceCulture);
            }
        }
        internal static string MenuImageLibrary {
            get {
                return ResourceManager.GetString("MenuImageLibrary", resourceCulture);
            }
        }
        internal static string MenuList {
            get {
                return ResourceManager.GetString("MenuList", resourceCulture);
            }
        }
        internal static string MenuLoad {
            get {
                return ResourceManager.GetString("MenuLoad", resourceCulture);
            }
        }
        internal static string MenuLoadFromFlickr {
            get {
                return ResourceManager.GetString("MenuLoadFromFlickr", resourceCulture);
            }
        }
        internal static string MenuLoadFromPhotobucket {
            get {
                return ResourceManager.GetString("MenuLoadFromPhotobucket", resourceCulture);
            }
        }
        internal static string MenuLoadImageDirectories {
            get {
                return ResourceManager.GetString("MenuLoadImageDirectories", resourceCulture);
            }
        }
        internal static string MenuLoadMasterImage {
            get {
                return ResourceManager.GetString("MenuLoadMasterImage", resourceCulture);
            }
        }
        internal static string MenuLoadSingleImages {
            get {
                return ResourceManager.GetString("MenuLoadSingleImages", resourceCulture);
            }
        }
        /// <summary>
        /// ChangeLanguage treats any clicked item whose Text equals this value as the web-page
        /// item. This text must therefore differ from every language item's Text, or that language
        /// can no longer be chosen.
        /// </summary>
        internal static string MenuMoreOnLine {
            get {
                return ResourceManager.GetString("MenuMoreOnLine", resourceCulture);
            }
        }
        internal static string MenuOnlineHelp {
            get {
                return ResourceManager.GetString("MenuOnlineHelp", resourceCulture);
            }
        }
        internal static string MenuOptions {
            get {
                return ResourceManager.GetString("MenuOptions", resourceCulture);
            }
        }
        internal static string MenuPhotoCollage {
            get {
                return ResourceManager.GetString("MenuPhotoCollage", resourceCulture);
            }
        }
        internal static string MenuPhotoMosaic {
            get {
                return ResourceManager.GetString("MenuPhotoMosaic", resourceCulture);
            }
        }
        internal static string MenuPrint {
            get {
                return ResourceManager.GetString("MenuPrint", resourceCulture);
            }
        }
        internal static string MenuProject {
            get {
                return ResourceManager.GetString("MenuProject", resourceCulture);
            }
        }
        internal static string MenuRemove {
            get {
                return ResourceManager.GetString("MenuRemove", resourceCulture);
            }
        }
        internal static string MenuRemoveAll {
            get {
                return ResourceManager.GetString("MenuRemoveAll", resourceCulture);
            }
        }
        internal static string MenuRemoveThis {
            get {
                return ResourceManager.GetString("MenuRemoveThis", resourceCulture);
            }
        }
        internal static string MenuRender {
            get {
                return ResourceManager.GetString("MenuRender", resourceCulture);
            }
        }
        internal static string MenuSave {
            get {
                return ResourceManager.GetString("MenuSave", resourceCulture);
            }
        }
        internal static string MenuSaveAs {
            get {
                return ResourceManager.GetString("MenuSaveAs", resourceCulture);
            }
        }
        internal static string MenuSaveAsHTML {
            get {
                return ResourceManager.GetString("MenuSaveAsHTML", resourceCulture);
            }
        }
        internal static string MenuSaveAsImage {
            get {
                return ResourceManager.GetString("MenuSaveAsImage", resourceCulture);
            }
        }
        internal static string MenuSetAsMaster {
            get {
                return ResourceManager.GetString("MenuSetAsMaster", resourceCulture);
            }
        }
        internal static string MenuThumbnails {
            get {
                return ResourceManager.GetString("MenuThumbnails", resourceCulture);
            }
        }
        internal static string MenuUnlock {
            get {
                return ResourceManager.GetString("MenuUnlock", resourceCulture);
            }
        }
        internal static string MenuUseDifferent {
            get {
                return ResourceManager.GetString("MenuUseDifferent", resourceCulture);
            }
        }
        internal static string MenuView {
            get {
                return ResourceManager.GetString("MenuView", resourceCulture);
            }
        }
        /// <summary>
        /// Caption of ChangeLanguage's restart question. A language file without this entry shows
        /// the caption "TorreNex".
        /// </summary>
        internal static string TorreNex {
            get {
                return ResourceManager.GetString("TorreNex", resourceCulture);
            }
        }
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        internal static string NoDuplicates {
            get {
                return ResourceManager.GetString("NoDuplicates", resourceCulture);
            }
        }
        internal static string NoImagesWithKeyword {
            get {
                return ResourceManager.GetString("NoImagesWithKeyword", resourceCulture);
            }
        }
        internal static string NoImagesWithTags {
            get {
                return ResourceManager.GetString("NoImagesWithTags", resourceCulture);
            }
        }
        internal static string NumberColumns {
            get {
                return ResourceManager.GetString("NumberColumns", resourceCulture);
            }
        }
        internal static string NumberImages {
            get {
                return ResourceManager.GetString("NumberImages", resourceCulture);
            }
        }
        internal static string NumberRows {
            get {
                return ResourceManager.GetString("NumberRows", resourceCulture);
            }
        }
        /// <summary>
        /// Each access performs a fresh lookup; nothing is cached in the property, so after the
        /// first load each read costs one hashtable lookup.
        /// </summary>
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        internal static string Opacity {
            get {
                return ResourceManager.GetString("Opacity", resourceCulture);
            }
        }
        internal static string OpenProject {
            get {
                return ResourceManager.GetString("OpenProject", resourceCulture);
            }
        }
        internal static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        internal static string Phase1of3Preparing {
            get {
                return ResourceManager.GetString("Phase1of3Preparing", resourceCulture);
            }
        }
        internal static string Phase2of3Arranging {
            get {
                return ResourceManager.GetString("Phase2of3Arranging", resourceCulture);
            }
        }
        internal static string Phase3of3finalRender {
            get {
                return ResourceManager.GetString("Phase3of3finalRender", resourceCulture);
            }
        }
        internal static string PhobucketAPIKey {
            get {
                return ResourceManager.GetString("PhobucketAPIKey", resourceCulture);
            }
        }
        internal static string PhotoBIMagesLoaded {
            get {
                return ResourceManager.GetString("PhotoBIMagesLoaded", resourceCulture);
            }
        }
        internal static string PreserveAspectRatio {
            get {
                return ResourceManager.GetString("PreserveAspectRatio", resourceCulture);
            }
        }
        internal static string PreviewInBrowser {
            get {
                return ResourceManager.GetString("PreviewInBrowser", resourceCulture);
            }
        }
        internal static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        internal static string PrintOptions {
            get {
                return ResourceManager.GetString("PrintOptions", resourceCulture);
            }
        }
        internal static string PrivateKey {
            get {
                return ResourceManager.GetString("PrivateKey", resourceCulture);
            }
        }
        internal static string ProcessingImageOutOfFN {
            get {
                return ResourceManager.GetString("ProcessingImageOutOfFN", resourceCulture);
            }
        }
        internal static string ProcessingOutOf {
            get {
                return ResourceManager.GetString("ProcessingOutOf", resourceCulture);
            }
        }
        internal static string ProductLegalBlob {
            get {
                return ResourceManager.GetString("ProductLegalBlob", resourceCulture);
            }
        }
        internal static string PyramidStack {
            get {
                return ResourceManager.GetString("PyramidStack", resourceCulture);
            }
        }
        internal static string RegisteredTo {
            get {
                return ResourceManager.GetString("RegisteredTo", resourceCulture);
            }
        }
        internal static string RegistrationInvalid {
            get {
                return ResourceManager.GetString("RegistrationInvalid", resourceCulture);
            }
        }
        internal static string RegistrationKey {
            get {
                return ResourceManager.GetString("RegistrationKey", resourceCulture);
            }
        }
        internal static string RegistrationSuccess {
            get {
                return ResourceManager.GetString("RegistrationSuccess", resourceCulture);
            }
        }
        internal static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        internal static string RemoveSelected {
            get {
                return ResourceManager.GetString("RemoveSelected", resourceCulture);
            }
        }
        internal static string RenderingImages {
            get {
                return ResourceManager.GetString("RenderingImages", resourceCulture);
            }
        }
        internal static string RenderingTerminated {
            get {
                return ResourceManager.GetString("RenderingTerminated", resourceCulture);
            }
        }
        internal static string ReplaceImage {
            get {
                return ResourceManager.GetString("ReplaceImage", resourceCulture);
            }
        }
        internal static string Resize {
            get {
                return ResourceManager.GetString("Resize", resourceCulture);
            }
        }
        /// <summary>
        /// Looked up like any other key. Load builds its file name from the culture string, not
        /// from this entry.
        /// </summary>
        internal static string Resource_en_us {
            get {
                return ResourceManager.GetString("Resource_en_us", resourceCulture);
            }
        }
        internal static string ResuseImages {
            get {
                return ResourceManager.GetString("ResuseImages", resourceCulture);
            }
        }
        internal static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        internal static string RightToLeft {
            get {
                return ResourceManager.GetString("RightToLeft", resourceCulture);
            }
        }
        internal static string RotateAndCrop {
            get {
                return ResourceManager.GetString("RotateAndCrop", resourceCulture);
            }
        }
        internal static string RotateAndFit {
            get {
                return ResourceManager.GetString("RotateAndFit", resourceCulture);
            }
        }
        internal static string RotateImages {
            get {
                return ResourceManager.GetString("RotateImages", resourceCulture);
            }
        }
        internal static string RowMatrix {
            get {
                return ResourceManager.GetString("RowMatrix", resourceCulture);
            }
        }
        internal static string SavedProjFiles {
            get {
                return ResourceManager.GetString("SavedProjFiles", resourceCulture);
            }
        }
        internal static string SaveHtmlOptions {
            get {
                return ResourceManager.GetString("SaveHtmlOptions", resourceCulture);
            }
        }
        internal static string ScaleToFit {
            get {
                return ResourceManager.GetString("ScaleToFit", resourceCulture);
            }
        }
        internal static string ScalingImage1of {
            get {
                return ResourceManager.GetString("ScalingImage1of", resourceCulture);
            }
        }
        internal static string SeadragonDeepZoom {
            get {
                return ResourceManager.GetString("SeadragonDeepZoom", resourceCulture);
            }
        }
        internal static string SearchingFlickr4Group {
            get {
                return ResourceManager.GetString("SearchingFlickr4Group", resourceCulture);
            }
        }
        internal static string SearchingFlickr4User {
            get {
                return ResourceManager.GetString("SearchingFlickr4User", resourceCulture);
            }
        }
        internal static string SearchingFlickrFor {
            get {
                return ResourceManager.GetString("SearchingFlickrFor", resourceCulture);
            }
        }
        internal static string SearchingFlickrForRecent {
            get {
                return ResourceManager.GetString("SearchingFlickrForRecent", resourceCulture);
            }
        }
        internal static string SearchingPhotoBFor {
            get {
                return ResourceManager.GetString("SearchingPhotoBFor", resourceCulture);
            }
        }
        internal static string SearchKeywords {
            get {
                return ResourceManager.GetString("SearchKeywords", resourceCulture);
            }
        }
        internal static string SelectImageFolder {
            get {
                return ResourceManager.GetString("SelectImageFolder", resourceCulture);
            }
        }
        internal static string SelectNumberTiles {
            get {
                return ResourceManager.GetString("SelectNumberTiles", resourceCulture);
            }
        }
        internal static string SilverlightDeepZoom {
            get {
                return ResourceManager.GetString("SilverlightDeepZoom", resourceCulture);
            }
        }
        internal static string Small {
            get {
                return ResourceManager.GetString("Small", resourceCulture);
            }
        }
        internal static string Steps {
            get {
                return ResourceManager.GetString("Steps", resourceCulture);
            }
        }
        internal static string Stretch {
            get {
                return ResourceManager.GetString("Stretch", resourceCulture);
            }
        }
        internal static string TargetImage {
            get {
                return ResourceManager.GetString("TargetImage", resourceCulture);
            }
        }
        internal static string TargetImageSize {
            get {
                return ResourceManager.GetString("TargetImageSize", resourceCulture);
            }
        }
        internal static string TerminateOrRedraw {
            get {
                return ResourceManager.GetString("TerminateOrRedraw", resourceCulture);
            }
        }
        internal static string Thumbnail {
            get {
                return ResourceManager.GetString("Thumbnail", resourceCulture);
            }
        }
        internal static string TimeElapsedMinuteAnd {
            get {
                return ResourceManager.GetString("TimeElapsedMinuteAnd", resourceCulture);
            }
        }
        internal static string TimeElapsedMinutesAnd {
            get {
                return ResourceManager.GetString("TimeElapsedMinutesAnd", resourceCulture);
            }
        }
        internal static string TimeElapsedSeconds {
            get {
                return ResourceManager.GetString("TimeElapsedSeconds", resourceCulture);
            }
        }
        internal static string TopToBottom {
            get {
                return ResourceManager.GetString("TopToBottom", resourceCulture);
            }
        }
        internal static string TraverseSubirectories {
            get {
                return ResourceManager.GetString("TraverseSubirectories", resourceCulture);
            }
        }
        internal static string TrialInfo {
            get {
                return ResourceManager.GetString("TrialInfo", resourceCulture);
            }
        }
        internal static string TriaVersionExpiresIn {
            get {
                return ResourceManager.GetString("TriaVersionExpiresIn", resourceCulture);
            }
        }
        internal static string UnableSaveDeepZoom {
            get {
                return ResourceManager.GetString("UnableSaveDeepZoom", resourceCulture);
            }
        }
        internal static string UnableToRegister {
            get {
                return ResourceManager.GetString("UnableToRegister", resourceCulture);
            }
        }
        internal static string Uniform {
            get {
                return ResourceManager.GetString("Uniform", resourceCulture);
            }
        }
        internal static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        internal static string UserNotFound {
            get {
                return ResourceManager.GetString("UserNotFound", resourceCulture);
            }
        }
        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        internal static string Vertical {
            get {
                return ResourceManager.GetString("Vertical", resourceCulture);
            }
        }
        internal static string ViewerProperties {
            get {
                return ResourceManager.GetString("ViewerProperties", resourceCulture);
            }
        }
        internal static string ViewerRadius {
            get {
                return ResourceManager.GetString("ViewerRadius", resourceCulture);
            }
        }
        internal static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        internal static string Languages {
            get {
                return ResourceManager.GetString("Languages", resourceCulture);
            }
        }
        internal static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        internal static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        internal static string Unlock {
            get {
                return ResourceManager.GetString("Unlock", resourceCulture);
            }
        }
        /// <summary>
        /// Load is internal, so other code can call it to refill the table. Because nothing is
        /// cached, each property then returns the new file's text on its next read.
        /// </summary>
        internal static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        internal static string EstimatedTime {
            get {
                return ResourceManager.GetString("EstimatedTime", resourceCulture);
            }
        }
        internal static string ShowMe {
            get {
                return ResourceManager.GetString("ShowMe", resourceCulture);
            }
        }
        internal static string Progress {
            get {
                return ResourceManager.GetString("Progress", resourceCulture);
            }
        }
        internal static string StopNow {
            get {
                return ResourceManager.GetString("StopNow", resourceCulture);
            }
        }
        internal static string ElapsedTime {
            get {
                return ResourceManager.GetString("ElapsedTime", resourceCulture);
            }
        }
        internal static string ThisIsTrial {
            get {
                return ResourceManager.GetString("ThisIsTrial", resourceCulture);
            }
        }
        internal static string IHaveKey {
            get {
                return ResourceManager.GetString("IHaveKey", resourceCulture);
            }
        }
        internal static string EnterKey {
            get {
                return ResourceManager.GetString("EnterKey", resourceCulture);
            }
        }
        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        internal static string Cache {
            get {
                return ResourceManager.GetString("Cache", resourceCulture);
            }
        }
        internal static string ImageDetails {
            get {
                return ResourceManager.GetString("ImageDetails", resourceCulture);
            }
        }
        internal static string Visit {
            get {
                return ResourceManager.GetString("Visit", resourceCulture);
            }
        }
        /// <summary>
        /// Adding a new text means adding a property like this one, plus a data element with the
        /// same name to each language file. A language file without that element shows the property
        /// name instead.
        /// </summary>
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
    }
}
