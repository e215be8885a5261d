/*
 * Supplies layout strings by layout code, trying a compressed local file cache first, then
 * LayoutManager lookups for the code and a fallback root code, then embedded resources. Any layout
 * found this way is written back to the local cache under the requested code.
 * DownloadLayoutIfExistsAsync is a separate path that pulls a layout from the cloud or from
 * embedded resources into the database and tells the user it applies on the next launch.
 */
using System;
using System.Threading.Tasks;

using JALRATO.BO.Mobile;
using JALRATO.BO.PS;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Services;

namespace JALRATO.Views
{
    public class Layouts
    {
        /// <summary>
        /// Returns true once a non-empty layout has been saved to the database, preferring the
        /// cloud copy over the embedded one. It returns false when neither source yields text or
        /// when any step throws.
        /// </summary>
        public static async Task<bool> DownloadLayoutIfExistsAsync(string pLayoutCode)
        {
            try
            {
                var layMan = new LayoutManager(pLayoutCode)
                {
                    _searchCloud = SystemSettings.GetSystemSettings().CheckOnlineResources
               };

                string layoutString = await layMan.LoadLayoutFromCloudAsync();
                if (!string.IsNullOrEmpty(layoutString))
                {
                    await layMan.SaveLayoutToDBAsync(layoutString);
                    Services.UI.AlertService.Toast(Voca.Translate("Layout has been downloaded. It will be used the next launch of this function"));
                    return true;
                }

                // The embedded fallback is looked up by the exact layout code only, with no root
                // or prefix matching.
                var embeddedLayout = EmbededFiles.GetResourcesFiles();
                if (embeddedLayout.TryGetValue(pLayoutCode, out string resource))
                {
                    string resourceString = EmbededFiles.GetResourceString(resource);
                    if (!string.IsNullOrEmpty(resourceString))
                    {
                        await layMan.SaveLayoutToDBAsync(resourceString);
                        Services.UI.AlertService.Toast(Voca.Translate("Layout has been copied. It will be used the next launch of this function"));
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the method then falls through to
                // return false.
                TextLogger.Debug(ex.Message);
            }
            finally
            {
                // Runs on success, failure and exception alike, so the waiting indicator is
                // dismissed on every exit.
                Services.UI.WaitingService.Done();
            }

            return false;
        }

        /// <summary>
        /// Returns the decorated layout text for pLayoutCode, falling back to pRoot. SearchCloud
        /// and UseOnlyLocalLayout are strings converted with ToBoolean, and an empty SearchCloud
        /// defers to the CheckOnlineResources setting.
        /// </summary>
        public static async Task<string> GetLayoutAsync(string pLayoutCode, string pRoot, string SearchCloud = "", string UseOnlyLocalLayout = "")
        {
            string result = LocalLayoutCache.GetLayout(pLayoutCode);

            // A local hit is returned unchanged only when UseOnlyLocalLayout is true. An empty
            // cache always continues to the lookups below.
            if (!UseOnlyLocalLayout.ToBoolean() || string.IsNullOrEmpty(result))
            {
                // With a cached layout, a reload happens only if AlwaysCheckNewLayout is set, so a
                // cached copy otherwise wins.
                if (string.IsNullOrEmpty(result) || SystemSettings.GetSystemSettings().AlwaysCheckNewLayout)
                {
                    if (string.IsNullOrEmpty(SearchCloud))
                    {
                        SearchCloud = SystemSettings.GetSystemSettings().CheckOnlineResources.ToString();
                    }

                    var layMan = new LayoutManager(pLayoutCode)
                    {
                        _searchCloud = SearchCloud.ToBoolean()
                    };

                    result = await layMan.LoadLayoutAsync();

                    // The root is tried only when it is set, differs from the code, and the first
                    // load came back empty. The manager's code is switched to pRoot here.
                    if (!string.IsNullOrEmpty(pRoot) && !pRoot.Equals(pLayoutCode) && string.IsNullOrEmpty(result))
                    {
                        layMan._layoutCode = pRoot;
                        result = await layMan.LoadLayoutAsync();
                    }

                    if (string.IsNullOrEmpty(result))
                    {
                        var embeddedLayout = EmbededFiles.GetResourcesFiles();

                        if (embeddedLayout.TryGetValue(pRoot, out string resourceName))
                        {   //Exact resource found
                            result = EmbededFiles.GetResourceString(resourceName);

                            if (!string.IsNullOrEmpty(result))
                            {   //IMPORTANT: Save a copy the code root/pLayoutCode to avoid checking for embedded files again
                                // The manager's code is reset because the root lookup above may
                                // have switched it. This stores the embedded copy under the
                                // requested code, and the save is not awaited.
                                layMan._layoutCode = pLayoutCode;
                                layMan.SaveLayoutToDBAsync(result).TaskFireAndForget();
                            }
                        }
                        else
                        {   //No result with root yet. Maybe we have something close #MLV_ production
                            // For example, pRoot "MLV_Item" with no resource of that name falls
                            // back to the MLV_Info resource. Unlike the exact match, this result
                            // is not saved to the database, though the cache write below still
                            // stores it.
                            if (pRoot.StartsWith("MLV_", StringComparison.OrdinalIgnoreCase))
                            {
                                if (embeddedLayout.TryGetValue("MLV_Info", out resourceName))
                                {
                                    result = EmbededFiles.GetResourceString(resourceName);
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(result))
                    {
                        // Cached under pLayoutCode even when the text came from the root or an
                        // embedded resource, so the next call hits the cache.
                        LocalLayoutCache.SaveLayout(pLayoutCode, result);
                    }
                }
            }

            // Every path, including a cache hit or an empty result, passes through this before
            // returning.
            result = EmbededFiles.DecompressAndDecorateBindingTags(result);
            return result;
        }

        /// <summary>
        /// File-backed cache in the Layout folder that stores layouts compressed and hands them
        /// back decompressed.
        /// </summary>
        private class LocalLayoutCache
        {
            internal static string GetLayout(string pLayoutCode)
            {
                // An empty code returns an empty string without touching the repository.
                if (!string.IsNullOrEmpty(pLayoutCode))
                {
                    string layoutString = new FileRepository(FileRepository.FolderType.Layout).LoadFromRepository(pLayoutCode, false);
                    return Compressor.Decompress(layoutString);
                }

                return string.Empty;
            }

            internal static void SaveLayout(string pLayoutCode, string pLayoutString)
            {
                try
                {
                    // Empty codes or layouts are not written, and a failure is logged and
                    // swallowed so a cache write cannot break a layout request.
                    if (!string.IsNullOrEmpty(pLayoutCode) && !string.IsNullOrEmpty(pLayoutString))
                    {
                        string compressedLayout = Compressor.Compress(pLayoutString);
                        new FileRepository(FileRepository.FolderType.Layout).SaveToRepository(pLayoutCode, compressedLayout, false);
                    }
                }
                catch (Exception ex)
                {
                    TextLogger.Log(ex);
                }
            }
        }
    }
}
