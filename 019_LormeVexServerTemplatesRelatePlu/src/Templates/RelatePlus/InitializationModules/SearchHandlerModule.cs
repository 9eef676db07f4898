using LormeVexServer.Community.Blog;
using LormeVexServer.Community.Club;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Community.Search;
using LormeVexServer.Data.Entity;
using LormeVexServer.Framework;
using LormeVexServer.Framework.Initialization;
using LormeVexServer.Search;
using LormeVexServer.Web;
using System;
using System.Linq;

namespace LormeVexServer.Templates.RelatePlus.InitializationModules
{
    [ModuleDependency(typeof(LormeVexServer.Web.InitializationModule))]
    public class SearchHandlerModule : IInitializableModule
    {
        /// <summary>
        /// Static so that repeated Initialize calls subscribe to the static UpdatingIndex event
        /// only once.
        /// </summary>
        static bool _isInitialized = false;

        #region IInitializableModule Members

        public void Initialize(InitializationEngine context)
        {
            // Only web application hosts alter index requests; other host types leave the event
            // unsubscribed.
            if (context.HostType == HostType.WebApplication)
            {
                if (!_isInitialized)
                {
                    LormeVexServer.Community.Search.SearchHandler.UpdatingIndex += SearchHandler_UpdatingIndex;
                    _isInitialized = true;
                }
            }
        }

        public void Preload(string[] parameters)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
            if (_isInitialized)
            {
                LormeVexServer.Community.Search.SearchHandler.UpdatingIndex -= SearchHandler_UpdatingIndex;
                _isInitialized = false;
            }
        }

        #endregion

        private void SearchHandler_UpdatingIndex(IEntity entity, IndexRequestItem item)
        {
            bool isOk = true;

            if (entity is Image)
            {
                Image img = entity as Image;

                // Filters run in order and stop at the first that rejects; a rejected image is
                // sent to the index as a removal rather than skipped.
                if (isOk)
                    isOk = FilterMemberPortrait(img);
                if (isOk)
                    isOk = FilterClubLogo(img);
                if (isOk)
                    isOk = FilterBlogImage(img);
            }


            if (!isOk)
                item.IndexAction = IndexAction.Remove;

            // Runs for every entity, whether or not it was marked for removal; it changes only
            // club wall posts.
            AddOwnerCategoryToWallPosts(entity, item);

        }

        /// <summary>
        /// IndexRequestItems for wall posts only have the default search-categories specified by MyBlog. If we wan't to 
        /// from the web tier be able to filter eg. wall posts for a club we have to add an additional category. 
        /// This method does that.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="item"></param>
        private void AddOwnerCategoryToWallPosts(IEntity entity, IndexRequestItem item)
        {
            Entry blogEntry = entity as Entry;

            if (IsWallPost(blogEntry))
            {
                // Adds "BlogOwnerContext:" followed by the owner's context, e.g.
                // "BlogOwnerContext:abc" for context "abc".
                item.Categories.Add("BlogOwnerContext:" + blogEntry.Blog.OwnedBy.Context);
            }
        }

        private static bool IsWallPost(Entry blogEntry)
        {
            // A wall post here is any entry whose blog is owned by a club; each link is
            // null-checked so other entities pass through.
            return blogEntry != null && blogEntry.Blog != null && blogEntry.Blog.OwnedBy != null && blogEntry.Blog.OwnedBy.Entity is Club;
        }

        /// <summary>
        /// Filter club logo. 
        /// </summary>
        /// <param name="img"></param>
        /// <returns>false if we should filter out the image, otherwise true</returns>
        private bool FilterClubLogo(Image img)
        {
            // Dereferences OwnedBy without a null check; the context match ignores case, so
            // "Logotype" also counts.
            if (String.Compare(img.OwnedBy.Context, "logotype", StringComparison.OrdinalIgnoreCase) == 0
                && img.OwnedBy.Entity is Club)
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Filter member portraits from the search DB. This is done because member portraits from different installations can get mixed up 
        /// and we don´t want to display member portraits from just any installation.
        /// </summary>
        /// <param name="img"></param>
        /// <returns>false if we should filter out the image, otherwise true</returns>
        private bool FilterMemberPortrait(Image img)
        {
            if (String.Compare(img.OwnedBy.Context, "portrait", StringComparison.OrdinalIgnoreCase) == 0
                && img.OwnedBy.Entity is LormeVexServer.Community.MyPage.MyPage)
            {
                return false;
            }

            // An owner with no context and no entity that is still dirty is also removed from the
            // index.
            if (img.OwnedBy.Context == null && img.OwnedBy.Entity == null && img.OwnedBy.IsDirty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Filter blog images from the search DB. This is done because blog images from different installations can get mixed up 
        /// and we don´t want to display blog images from just any installation.
        /// </summary>
        /// <param name="img"></param>
        /// <returns>false if we should filter out the image, otherwise true</returns>
        private bool FilterBlogImage(Image img)
        {
            // Any image in a gallery owned by a blog is removed, whatever the image's own owner.
            if (img != null && img.ImageGallery != null && img.ImageGallery.OwnedBy != null && img.ImageGallery.OwnedBy.Entity is Blog)
            {
                return false;
            }

            return true;
        }
    }
}
