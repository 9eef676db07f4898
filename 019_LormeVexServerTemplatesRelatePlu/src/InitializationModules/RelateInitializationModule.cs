/*
 * Configures the template at startup. It registers the dynamic data store provider for
 * CMSPageEntity, and hooks a callback on the image gallery handler that supplies a placeholder
 * thumbnail when an image is missing. Uninitialize unhooks that same callback.
 */
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Data.Entity;
using LormeVexServer.Framework;
using LormeVexServer.Framework.Initialization;
using LormeVexServer.Sample.DynamicDataStoreEntity;
using LormeVexServer.Web;

namespace LormeVexServer.Templates.RelatePlus.InitializationModules
{
    [ModuleDependency(typeof(LormeVexServer.Common.InitializationModule))]
    public class RelateInitializationModule : IInitializableModule
    {
        /// <summary>
        /// Ignores the requested size and format when choosing the picture: every missing image
        /// gets the same placeholder, wrapped in a thumbnail carrying those values.
        /// </summary>
        private Thumbnail MissingImageHandler(Image img, int width, int height, ThumbnailFormat format)
        {
            return new MissingThumbnail(img, width, height, format);
        }

        #region Nested type: MissingThumbnail

        private class MissingThumbnail : Thumbnail
        {
            /// <summary>
            /// Passes -1 as the thumbnail's own ID, followed by the requested size, the missing
            /// image's ID and the format.
            /// </summary>
            public MissingThumbnail(Image img, int width, int height, ThumbnailFormat format)
                : base(-1, width, height, img.ID, format)
            {
            }

            public override string Url
            {
                get
                {
                    // Resolves the app-relative placeholder path to an absolute one on every read
                    // of Url.
                    return VirtualPathUtilityEx.ToAbsolute("~/Templates/RelatePlus/Styles/Images/noThumbnail.png");
                }
            }
        }


        #endregion

        #region IInitializableModule Members

        public void Initialize(InitializationEngine context)
        {
            //Register the EntityProvider for CMSPageEntity
            EntityProviderHandler.Instance.RegisterEntityProvider<DynamicDataStoreEntityProvider, CMSPageEntity>();

            ImageGalleryHandler galHand = ImageGalleryHandler.Instance;
            // Subscribes a method group bound to this module instance.
            galHand.GetThumbnailForMissingImageCallback += MissingImageHandler;

        }

        public void Uninitialize(InitializationEngine context)
        {
            ImageGalleryHandler galHand = ImageGalleryHandler.Instance;
            // The removal only matches if it runs on the same module instance that subscribed,
            // because delegates compare by method and target.
            galHand.GetThumbnailForMissingImageCallback -= MissingImageHandler;
        }

        public void Preload(string[] parameters)
        {
        }

        #endregion

    }
}
