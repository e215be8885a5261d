/*
 * Finds the layout templates and images embedded as manifest resources in this assembly, and turns
 * compact layout templates into XAML binding markup. On first use, BuildResourceDictionaries scans
 * every manifest resource name once and files each one under a short key in one of two
 * case-insensitive dictionaries: images by file extension, everything else as layouts. The getters
 * and lookup methods all read those two static dictionaries. Layout keys for a business object
 * type are a prefix plus the type's full name with dots turned into underscores. GetLayoutString
 * reads the resource text and passes it through DecompressAndDecorateBindingTags, which expands
 * function-style tags into converter bindings before it translates the generic #_ … _# markers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JALRATO.CORE;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using Xamarin.Forms;

namespace JALRATO.Helper
{
	public static class EmbededFiles
	{
	    /// <summary>
	    /// Both maps stay null until the first lookup and are then filled together by
	    /// BuildResourceDictionaries. The values are full manifest resource names, the form that
	    /// GetResourceString and ImageSource.FromResource expect.
	    /// </summary>
	    private static Dictionary<string,string> _imageFiles; //Key=ShortFileName, Value = AbsoluteName
	    private static Dictionary<string,string> _resourceFiles; //Key=ShortFileName, Value = AbsoluteName



        /// <summary>
        /// Retrieve the Embeded XML Layout Code for the MasterListView Cell Item for the given Business Object Type
        /// </summary> 
         public static string GetEmbededCellViewTemplate(Type pType)
         {
            // A null type yields an empty string, the same result as a type that has no embedded
            // list layout.
            if (pType == null)
                return string.Empty;

            // For a type whose ToString is MyApp.BO.Invoice the key is MLV_MyApp_BO_Invoice. The
            // dictionary ignores case, so the resource's short name has to match only apart from
            // letter case.
            string layoutCode = "MLV_" + pType.ToString().Replace(".", "_");
            if (!GetResourcesFiles().TryGetValue(layoutCode, out var resFile))
                return string.Empty;

            // Returns the resource text as stored; unlike GetLayoutString, this applies no
            // decompression and no tag expansion.
            return GetResourceString(resFile);
		}

        /// <summary>
        /// Retrieve the Embeded XML Layout Code for the Edit View for the given Business Object Type
        /// </summary>
        public static string GetEditBOTemplate(Type pType)
        {
            if (pType == null)
                return string.Empty;

            // Uses the same key scheme as the list layout but with the EDIT_ prefix, e.g.
            // EDIT_MyApp_BO_Invoice.
            string layoutCode = "EDIT_" + pType.ToString().Replace(".", "_");
            if (!GetResourcesFiles().TryGetValue(layoutCode, out var resFile))
                return string.Empty;

            return GetResourceString(resFile);
        }

        public static bool HasEditBOLayout(Type pType)
        {
            if (pType == null)
                return false;

            // Only checks that the key exists; nothing is read or decompressed.
            return GetResourcesFiles().ContainsKey("EDIT_" + pType.ToString().Replace(".", "_"));
        }

        internal static bool HasListViewLayout(Type pType)
        {
            if (pType == null)
                return false;

            return GetResourcesFiles().ContainsKey("MLV_" + pType.ToString().Replace(".", "_"));
        }

        internal static bool HasLayout(string pLayoutCode)
        {
            // Takes a ready-made layout code, so callers must supply any MLV_ or EDIT_ prefix
            // themselves; matching ignores case.
            return GetResourcesFiles().ContainsKey(pLayoutCode);
        }

        /// <summary>
        /// Each getter tests only its own field, but the builder fills both maps, so the first call
        /// to either getter builds both.
        /// </summary>
        public static Dictionary<string, string> GetResourcesFiles()
	    {
	        if (_resourceFiles == null)
	            BuildResourceDictionaries();

	        return _resourceFiles;
	    }
	    public static Dictionary<string, string> GetImageFiles()
	    {
	        if (_imageFiles == null)
	            BuildResourceDictionaries();

	        return _imageFiles;
	    }

	    /// <summary>
	    /// Replaces both maps with new ones built from the names returned by
	    /// GetManifestResourceNames.
	    /// </summary>
	    private static void BuildResourceDictionaries()
	    {
	        _resourceFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	        _imageFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var assembly = typeof(EmbededFiles).Assembly;
            var resourceNames = assembly.GetManifestResourceNames();
            foreach (var f in resourceNames)
            {
                
                var fileName = f.ShortFileName().Leaf();
                // The extension test runs on the full manifest name. A resource ending in .png,
                // .bmp, .jpg, .svg or .gif goes to the image map; every other resource, layouts
                // and XAML included, goes to the resource map.
                if (f.MatchesRegExp(@"\.png$|\.bmp$|\.jpg$|\.svg$|\.gif$"))
                {
                    //Images
                    if (!_imageFiles.ContainsKey(fileName))
                        _imageFiles.Add(fileName, f);
                }
                else
                {
                    // When two resources reduce to the same key (compared ignoring case), the
                    // first name returned by the assembly is kept and later ones are dropped
                    // without notice.
                    if (!_resourceFiles.ContainsKey(fileName))
                        _resourceFiles.Add(fileName, f);
                }
            }
        }

        /// <summary>
        /// Retrieve the embeded resource file as string, given the manifest resource name of the embeded file
        /// </summary>
        public static string GetResourceString(string pFileName)
        {
            var assembly = typeof(EmbededFiles).Assembly;
            // pFileName must be a full manifest name, such as a value from GetResourcesFiles, not
            // the short key. For an unknown name GetManifestResourceStream returns null and the
            // StreamReader constructor throws ArgumentNullException.
            using (var stream = assembly.GetManifestResourceStream(pFileName))
            using (var reader = new StreamReader(stream))
            {
                // Reads the whole resource into one string; the using blocks dispose both the
                // reader and the stream on return.
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Retrieve a layout from the embeded files. If the layout was not found, then the generic layout will be retrieved.
        /// If the generic layout file is not defined or was not found, then return an empty string.
        /// </summary>
        public static string GetLayoutString(string pLayoutCode, string FallBackToGenericLayout="")
        {
            // The specific layout code wins; the generic code is consulted only when the specific
            // key is absent.
            if (GetResourcesFiles().TryGetValue(pLayoutCode,out var resourceName))    
                return DecompressAndDecorateBindingTags(GetResourceString(resourceName));

            // An empty or omitted fallback code skips the second lookup, which leads straight to
            // the empty-string result.
            if (!string.IsNullOrEmpty(FallBackToGenericLayout) && GetResourcesFiles().TryGetValue(FallBackToGenericLayout, out var fallBackResourceName))
                return DecompressAndDecorateBindingTags(GetResourceString(fallBackResourceName));
            
            return string.Empty;
        }

        /// <summary>
        /// Returns the raw NotAvailableXaml resource without decompressing it or expanding its
        /// tags, or an empty string when that resource isn't embedded.
        /// </summary>
        internal static string GetNotFoundXaml()
        {
            //This view will be used when the left panel items have no ListView with the corrent ListViewUI code. This will happen
            //when a business object class does not have the JALRATOListViewItem Layout embeded.
            if (GetResourcesFiles().TryGetValue("NotAvailableXaml", out var resourceName))
                    return GetResourceString(resourceName);

            return string.Empty;
        }

        private static string GetResourceImageName(string pName)
        {
            // An unknown image key maps to the fixed name JALRATO.Assets.Images.Preferences.png,
            // so a miss still yields a resource name to load.
            if (GetImageFiles().TryGetValue(pName, out var resourceName))
                return resourceName;

            return "JALRATO.Assets.Images.Preferences.png";
        }
        internal static ImageSource GetResourceImage(string pName)
        {
            return  ImageSource.FromResource(GetResourceImageName(pName));
        }

        public static string DecompressAndDecorateBindingTags(string pLayoutString)
            
        {
            // Null and empty input are returned unchanged, before Decompress is ever called.
            if (string.IsNullOrEmpty(pLayoutString))
                return pLayoutString;

		    //0 - Decompress the layout
            pLayoutString = pLayoutString.Decompress();


            //1 - Binding Functions
            /******************************************************************************/
            pLayoutString = ProcessSLookup(pLayoutString);
            // These function-tag passes, the SLookup pass above included, must run before step 2.
            // Step 2 turns #_ into {Binding, and after that the #_Name( … )_# patterns would no
            // longer match.
            pLayoutString = ProcessSValue(pLayoutString);
            pLayoutString = ProcessSDate(pLayoutString);
	        pLayoutString = ProcessSPeriod(pLayoutString);
	        pLayoutString = ProcessSImage(pLayoutString);
            pLayoutString = ProcessImage(pLayoutString);
            pLayoutString = ProcessVoca(pLayoutString);
            pLayoutString = ProcessColor(pLayoutString);

            //2 - Translate binding signals ( layout template uses #_ and _# in order to avoid problems with Xamarin compilers)
            pLayoutString = pLayoutString.Replace(@"#_", @"{Binding ");
            // #_ is replaced first and _# afterwards, so #_Name_# becomes {Binding Name } and
            // #S_Key_# becomes {StaticResource Key }; the same closing marker serves both forms.
            pLayoutString = pLayoutString.Replace(@"#S_", @"{StaticResource ");
            pLayoutString = pLayoutString.Replace(@"_#", " }");
            // Removes a leading Path=. from a binding, so #_Path=., Converter=X_# ends up as
            // {Binding  Converter=X }.
            pLayoutString = pLayoutString.Replace("{Binding Path=.,", "{Binding ");

            return pLayoutString.Trim();


        }

        /******************************************************************************/
        private static string ProcessSLookup(string pLayoutString)
        {
            // Matches #_SLookup( … )_# in any letter case; the argument may not contain an opening
            // parenthesis. Each match is substituted with string Replace, so all identical copies
            // of a tag are replaced on the first pass.
            var matchesLookup = System.Text.RegularExpressions.Regex.Matches(pLayoutString, @"#_SLookup\([^\(]+\)_#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in matchesLookup)
                pLayoutString = pLayoutString.Replace(m.Value, TranslateSLookup(m.Value));

            return pLayoutString;
        }

        private static string TranslateSLookup(string pOriginal)
        {
            //SLookup(_BO_, ListUrl)
            //SLookup(_BO_, ListUrl | DisplayField)
            //SLookup(_BO_, ListUrl ; DisplayField)
            var parameters = pOriginal.GetTextByRegExp(@"(?<=\()[^\)]+").Split(new[] { ',', ';', '|' });
            // Arguments are split on comma, semicolon or bar and are not trimmed.
            // SLookup(CustomerId, Customers|Name) gives CustomerId, " Customers" and Name, which
            // produces {Binding CustomerId , Converter = {StaticResource SLookup},
            // ConverterParameter =  Customers|Name}.
            var listUrl = "";
            var lookFor = "";
            var dispField = "";
            // Missing arguments stay empty, so a single argument leaves ConverterParameter as just
            // the bar between two empty parts; arguments after the third are ignored.
            if (parameters.Count() > 0)
                lookFor = parameters[0];
            if (parameters.Count() > 1)
                listUrl = parameters[1];
            if (parameters.Count() > 2)
                dispField = parameters[2];

            var result = "{Binding LookFor , Converter = {StaticResource SLookup}, ConverterParameter = ListUrl|Display}";
            return result.Replace("LookFor", lookFor).Replace("ListUrl", listUrl).Replace("Display", dispField);

        }
        /******************************************************************************/
        private static string ProcessSValue(string pLayoutString)
        {
            // Follows the same matching rules as ProcessSLookup, for #_SValue( … )_#.
            var matchesLookup = System.Text.RegularExpressions.Regex.Matches(pLayoutString, @"#_SValue\([^\(]+\)_#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in matchesLookup)
                pLayoutString = pLayoutString.Replace(m.Value, TranslateSValue(m.Value));

            return pLayoutString;
        }
        private static string TranslateSValue(string pOriginal)
        {
            //SValue(_BO_)
            //SValue(_BO_ | DisplayField)
            //SValue(_BO_ ; DisplayField)
            var parameters = pOriginal.GetTextByRegExp(@"(?<=\()[^\)]+").Split(new[] { ';', '|' });
            // Only semicolon and bar separate arguments here, so a comma stays inside the bound
            // path. SValue(Amount|Currency) gives {Binding Amount , Converter = {StaticResource
            // SValue}, ConverterParameter = Currency}.
            var valueText = "";
            var dispField = "";
            if (parameters.Count() > 0)
                valueText = parameters[0];
            if (parameters.Count() > 1)
                dispField = parameters[1];

            var result = "{Binding ValueText , Converter = {StaticResource SValue}, ConverterParameter = Display}";
            return result.Replace("ValueText", valueText).Replace("Display", dispField);

        }
        /******************************************************************************/
        private static string ProcessSDate(string pLayoutString)
        {
            var matchesLookup = System.Text.RegularExpressions.Regex.Matches(pLayoutString, @"#_SDate\([^\(]+\)_#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in matchesLookup)
                pLayoutString = pLayoutString.Replace(m.Value, TranslateSDate(m.Value));

            return pLayoutString;
        }
        private static string TranslateSDate(string pOriginal)
        {
            //SDate(_BO_)
            //SDate(_BO_, format)
            //SDate(_BO_ | DisplayField)
            //SDate(_BO_ ; DisplayField)
            var parameters = pOriginal.GetTextByRegExp(@"(?<=\()[^\)]+").Split(new[] { ',', ';', '|' });
            // The second argument becomes ConverterParameter whether it follows a comma (a format)
            // or a ; or |, and any third argument is dropped. SDate(DueDate, dd/MM/yyyy) yields
            // ConverterParameter =  dd/MM/yyyy, with the leading space kept.
            var valueText = "";
            var dispField = "";
            if (parameters.Count() > 0)
                valueText = parameters[0];
            if (parameters.Count() > 1)
                dispField = parameters[1];

            var result = "{Binding ValueText , Converter = {StaticResource SDate}, ConverterParameter = Display}";
            return result.Replace("ValueText", valueText).Replace("Display", dispField);
        }

        /******************************************************************************/
        private static string ProcessSPeriod(string pLayoutString)
        {
            var matchesLookup = System.Text.RegularExpressions.Regex.Matches(pLayoutString, @"#_SPeriod\([^\(]+\)_#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in matchesLookup)
                pLayoutString = pLayoutString.Replace(m.Value, TranslateSPeriod(m.Value));

            return pLayoutString;
        }
        private static string TranslateSPeriod(string pOriginal)
        {
            //SPeriod(_BO_)
            //SPeriod(_BO_, format)
            //SPeriod(_BO_ | DisplayField)
            //SPeriod(_BO_ ; DisplayField)
            var parameters = pOriginal.GetTextByRegExp(@"(?<=\()[^\)]+").Split(new[] { ',', ';', '|' });
            // Handles arguments the same way as TranslateSDate but targets the SPeriod converter.
            var valueText = "";
            var dispField = "";
            if (parameters.Count() > 0)
                valueText = parameters[0];
            if (parameters.Count() > 1)
                dispField = parameters[1];

            var result = "{Binding ValueText , Converter = {StaticResource SPeriod}, ConverterParameter = Display}";
            return result.Replace("ValueText", valueText).Replace("Display", dispField);
        }
        /******************************************************************************/
        private static string ProcessSImage(string pLayoutString)
        {
            var matchesLookup = System.Text.RegularExpressions.Regex.Matches(pLayoutString, @"#_SImage\([^\(]+\)_#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in matchesLookup)
                pLayoutString = pLayoutString.Replace(m.Value, TranslateSImage(m.Value));

            return pLayoutString;
        }
        private static string TranslateSImage(string pOriginal)
        {
            //SImage(_BO_)
            //SImage(_BO_ | DisplayField)
            //SImage(_BO_ ; DisplayField)
            var parameters = pOriginal.GetTextByRegExp(@"(?<=\()[^\)]+").Split(new[] { ',',';', '|' });
            var valueText = "";
            var dispField = "";
            if (parameters.Count() > 0)
                valueText = parameters[0];
            if (parameters.Count() > 1)
                dispField = parameters[1];

            // Without a second argument the binding gets no ConverterParameter at all, rather than
            // an empty one: SImage(Photo) gives {Binding Photo , Converter = {StaticResource
            // ResImg}}.
            if (string.IsNullOrEmpty(dispField))
            {
                var result1 = "{Binding FieldName , Converter = {StaticResource ResImg}}";
                return result1.Replace("FieldName", valueText);
            }

            var result = "{Binding FieldName , Converter = {StaticResource ResImg}, ConverterParameter = Display}";
            return result.Replace("FieldName", valueText).Replace("Display", dispField);
        }
        /******************************************************************************/
        private static string ProcessImage(string pLayoutString)
        {
            var matchesLookup = System.Text.RegularExpressions.Regex.Matches(pLayoutString, @"#_Image\([^\(]+\)_#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in matchesLookup)
                pLayoutString = pLayoutString.Replace(m.Value, TranslateImage(m.Value));

            return pLayoutString;
        }
        private static string TranslateImage(string pOriginal)
        {
            //Image (old_name.png)
            //Image (new_name.png)

            var valueText = pOriginal.GetTextByRegExp(@"(?<=\()[^\)]+");
            // The whole text between the parentheses becomes the parameter, and the binding has no
            // path, so it binds to the current context. Image(logo.png) yields {Binding Converter
            // = {StaticResource Image}, ConverterParameter = logo.png}.
            var result = "{Binding Converter = {StaticResource Image}, ConverterParameter = Display}";
            return result.Replace("Display", valueText);
        }

        private static string ProcessVoca(string pLayoutString)
        {
            // The tag in the layout is named Translate and expands to the converter resource of
            // the same name.
            var matchesLookup = System.Text.RegularExpressions.Regex.Matches(pLayoutString, @"#_Translate\([^\(]+\)_#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in matchesLookup)
                pLayoutString = pLayoutString.Replace(m.Value, TranslateVoca(m.Value));

            return pLayoutString;
        }
        private static string TranslateVoca(string pOriginal)
        {
            //Translate (Original)
            var original = pOriginal.GetTextByRegExp(@"(?<=\()[^\)]+");
            // The text inside the parentheses is passed unchanged as ConverterParameter, with no
            // splitting; the binding itself has no path.
            var result = "{Binding Converter = {StaticResource Translate}, ConverterParameter = original}";
            return result.Replace("original", original);
        }
        /******************************************************************************/
        private static string ProcessColor(string pLayoutString)
        {
            var matchesLookup = System.Text.RegularExpressions.Regex.Matches(pLayoutString, @"#_GetColor\([^\(]+\)_#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in matchesLookup)
                pLayoutString = pLayoutString.Replace(m.Value, TranslateColor(m.Value));

            return pLayoutString;
        }
        private static string TranslateColor(string pOriginal)
        {
            // As with Translate, the whole argument goes to the GetColor converter as
            // ConverterParameter, without splitting on separators.
            var val = pOriginal.GetTextByRegExp(@"(?<=\()[^\)]+");
            var result = "{Binding Converter = {StaticResource GetColor}, ConverterParameter = value}";
            return result.Replace("value", val);
        }
    }

}
