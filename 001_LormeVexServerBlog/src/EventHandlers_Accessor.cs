/*
 * Lets tests drive a LormeVexServer.Blog.EventHandlers object by forwarding its IHttpModule
 * members and its private handlers and helpers through MSTest's PrivateObject. The target type is
 * resolved once in the static constructor, and AttachShadow wraps an existing instance. Each
 * method builds a parameter type array and an argument array of equal length and calls Invoke by
 * name. The target member is therefore chosen by declared types, not by the runtime types of the
 * arguments. SetupEventListeners and the three page event handlers also replace a sender that is
 * itself an accessor with the object it wraps before forwarding.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Web;

namespace LormeVexServer.Blog
{
    [Shadowing("LormeVexServer.Blog.EventHandlers")]
    public class EventHandlers_Accessor : BaseShadow, System.Web.IHttpModule
    {

        /// <summary>
        /// Static PrivateType shared by every EventHandlers_Accessor. The static constructor sets
        /// it, so it is ready before AttachShadow or any constructor runs.
        /// </summary>
        protected static PrivateType m_privateType;

        static EventHandlers_Accessor()
        {
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.EventHandlers");
        }

        public EventHandlers_Accessor(PrivateObject privateObject) :
                base(privateObject)
        {
        }

        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }

        /// <summary>
        /// Wraps an existing module object without calling anything on it, so Init does not run
        /// unless the test calls it.
        /// </summary>
        public static EventHandlers_Accessor AttachShadow(object target)
        {
            return new EventHandlers_Accessor(new PrivateObject(target, m_privateType));
        }

        [Shadowing("Dispose@0")]
        public void Dispose()
        {
            System.Type[] parameterTypes = new System.Type[0];
            object[] arguments = new object[0];
            m_privateObject.Invoke("Dispose", parameterTypes, arguments);
        }

        /// <summary>
        /// Forwards Init with the given HttpApplication, so the target module's own initialization
        /// runs against whatever application the test supplies.
        /// </summary>
        [Shadowing("Init@1")]
        public void Init(System.Web.HttpApplication context)
        {
            System.Type[] parameterTypes = new System.Type[1];
            object[] arguments = new object[1];
            parameterTypes[0] = typeof(System.Web.HttpApplication);
            arguments[0] = context;
            m_privateObject.Invoke("Init", parameterTypes, arguments);
        }

        /// <summary>
        /// Unwraps the sender, then forwards to the private handler. For example, a sender that is
        /// a BlogPost_Accessor is replaced by its Target, the real BlogPost, while a plain object
        /// or null is passed unchanged. The event args are never unwrapped.
        /// </summary>
        [Shadowing("SetupEventListeners@2")]
        public void SetupEventListeners(object sender, System.EventArgs e)
        {
            System.Type[] parameterTypes = new System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(object);
            parameterTypes[1] = typeof(System.EventArgs);
            // targetArguments and arguments refer to the same array, so the write at index 0 lands
            // in the argument list that Invoke receives.
            object[] targetArguments = arguments;
            int senderIndex = 0;
            object senderArgument = sender;
            if ((sender != null))
            {
                object candidate = senderArgument;
                BaseShadow shadow = (candidate as BaseShadow);
                if ((candidate is BaseShadow))
                {
                    senderArgument = shadow.Target;
                }
                else
                {
                    senderArgument = candidate;
                }
            }
            targetArguments[senderIndex] = senderArgument;
            arguments[1] = e;
            m_privateObject.Invoke("SetupEventListeners", parameterTypes, arguments);
        }

        /// <summary>
        /// The empty type array selects the overload of RemoveEventListeners that takes no
        /// parameters.
        /// </summary>
        [Shadowing("RemoveEventListeners@0")]
        public void RemoveEventListeners()
        {
            System.Type[] parameterTypes = new System.Type[0];
            object[] arguments = new object[0];
            m_privateObject.Invoke("RemoveEventListeners", parameterTypes, arguments);
        }

        /// <summary>
        /// Uses the same sender unwrapping as SetupEventListeners, then forwards the PageEventArgs
        /// unchanged. Declaring typeof(object) for the sender keeps the lookup valid whatever the
        /// sender's runtime type is.
        /// </summary>
        [Shadowing("CreatingPage@2")]
        public void CreatingPage(object sender, LormeVexServer.PageEventArgs e)
        {
            System.Type[] parameterTypes = new System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(object);
            parameterTypes[1] = typeof(LormeVexServer.PageEventArgs);
            object[] targetArguments = arguments;
            int senderIndex = 0;
            object senderArgument = sender;
            if ((sender != null))
            {
                object candidate = senderArgument;
                BaseShadow shadow = (candidate as BaseShadow);
                if ((candidate is BaseShadow))
                {
                    senderArgument = shadow.Target;
                }
                else
                {
                    senderArgument = candidate;
                }
            }
            targetArguments[senderIndex] = senderArgument;
            arguments[1] = e;
            m_privateObject.Invoke("CreatingPage", parameterTypes, arguments);
        }

        /// <summary>
        /// Forwards to CreatedPage with the same unwrapping of an accessor sender. A null sender
        /// skips the check and stays null in slot 0.
        /// </summary>
        [Shadowing("CreatedPage@2")]
        public void CreatedPage(object sender, LormeVexServer.PageEventArgs e)
        {
            System.Type[] parameterTypes = new System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(object);
            parameterTypes[1] = typeof(LormeVexServer.PageEventArgs);
            object[] targetArguments = arguments;
            int senderIndex = 0;
            object senderArgument = sender;
            if ((sender != null))
            {
                object candidate = senderArgument;
                BaseShadow shadow = (candidate as BaseShadow);
                if ((candidate is BaseShadow))
                {
                    senderArgument = shadow.Target;
                }
                else
                {
                    senderArgument = candidate;
                }
            }
            targetArguments[senderIndex] = senderArgument;
            arguments[1] = e;
            m_privateObject.Invoke("CreatedPage", parameterTypes, arguments);
        }

        /// <summary>
        /// Like the other page event forwarders, this one unwraps only the sender. The
        /// PageEventArgs is passed as given.
        /// </summary>
        [Shadowing("PublishingPage@2")]
        public void PublishingPage(object sender, LormeVexServer.PageEventArgs e)
        {
            System.Type[] parameterTypes = new System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(object);
            parameterTypes[1] = typeof(LormeVexServer.PageEventArgs);
            object[] targetArguments = arguments;
            int senderIndex = 0;
            object senderArgument = sender;
            if ((sender != null))
            {
                object candidate = senderArgument;
                BaseShadow shadow = (candidate as BaseShadow);
                if ((candidate is BaseShadow))
                {
                    senderArgument = shadow.Target;
                }
                else
                {
                    senderArgument = candidate;
                }
            }
            targetArguments[senderIndex] = senderArgument;
            arguments[1] = e;
            m_privateObject.Invoke("PublishingPage", parameterTypes, arguments);
        }

        /// <summary>
        /// Passes the container reference first and the DateTime second, matching the declared type
        /// order. The DateTime is boxed into the argument array, and the result is cast back to
        /// PageReference.
        /// </summary>
        [Shadowing("GetDatePageRef@2")]
        public LormeVexServer.Core.PageReference GetDatePageRef(LormeVexServer.Core.PageReference dateContainerRef, System.DateTime published)
        {
            System.Type[] parameterTypes = new System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(LormeVexServer.Core.PageReference);
            parameterTypes[1] = typeof(System.DateTime);
            arguments[0] = dateContainerRef;
            arguments[1] = published;
            return ((LormeVexServer.Core.PageReference)((object)(m_privateObject.Invoke("GetDatePageRef", parameterTypes, arguments))));
        }

        /// <summary>
        /// The four arguments go in the declared order PageReference, string, DateTime, bool. The
        /// two arrays must stay aligned index by index, or Invoke looks for a different signature.
        /// The DateTime and bool are boxed when stored.
        /// </summary>
        [Shadowing("CreateDatePage@4")]
        public LormeVexServer.Core.PageReference CreateDatePage(LormeVexServer.Core.PageReference parent, string name, System.DateTime startPublish, bool isTeamLevel)
        {
            System.Type[] parameterTypes = new System.Type[4];
            object[] arguments = new object[4];
            parameterTypes[0] = typeof(LormeVexServer.Core.PageReference);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(System.DateTime);
            parameterTypes[3] = typeof(bool);
            arguments[0] = parent;
            arguments[1] = name;
            arguments[2] = startPublish;
            arguments[3] = isTeamLevel;
            return ((LormeVexServer.Core.PageReference)((object)(m_privateObject.Invoke("CreateDatePage", parameterTypes, arguments))));
        }

        /// <summary>
        /// Forwards the page to the target's SetAccessRights, with PageData declared as the
        /// parameter type.
        /// </summary>
        [Shadowing("SetAccessRights@1")]
        public void SetAccessRights(LormeVexServer.Core.PageData page)
        {
            System.Type[] parameterTypes = new System.Type[1];
            object[] arguments = new object[1];
            parameterTypes[0] = typeof(LormeVexServer.Core.PageData);
            arguments[0] = page;
            m_privateObject.Invoke("SetAccessRights", parameterTypes, arguments);
        }

        /// <summary>
        /// CreateTeamPages and CreatePersonalPages take only the event args and no sender, so
        /// nothing is unwrapped before forwarding.
        /// </summary>
        [Shadowing("CreateTeamPages@1")]
        public void CreateTeamPages(LormeVexServer.PageEventArgs e)
        {
            System.Type[] parameterTypes = new System.Type[1];
            object[] arguments = new object[1];
            parameterTypes[0] = typeof(LormeVexServer.PageEventArgs);
            arguments[0] = e;
            m_privateObject.Invoke("CreateTeamPages", parameterTypes, arguments);
        }

        [Shadowing("CreatePersonalPages@1")]
        public void CreatePersonalPages(LormeVexServer.PageEventArgs e)
        {
            System.Type[] parameterTypes = new System.Type[1];
            object[] arguments = new object[1];
            parameterTypes[0] = typeof(LormeVexServer.PageEventArgs);
            arguments[0] = e;
            m_privateObject.Invoke("CreatePersonalPages", parameterTypes, arguments);
        }

        /// <summary>
        /// Runs the parameterless CheckTagRoot on the target, and no value comes back.
        /// </summary>
        [Shadowing("CheckTagRoot@0")]
        public void CheckTagRoot()
        {
            System.Type[] parameterTypes = new System.Type[0];
            object[] arguments = new object[0];
            m_privateObject.Invoke("CheckTagRoot", parameterTypes, arguments);
        }

        /// <summary>
        /// Forwards a single PageReference to SetBlogStart, with its type declared so that a null
        /// reference still resolves.
        /// </summary>
        [Shadowing("SetBlogStart@1")]
        public void SetBlogStart(LormeVexServer.Core.PageReference pageRef)
        {
            System.Type[] parameterTypes = new System.Type[1];
            object[] arguments = new object[1];
            parameterTypes[0] = typeof(LormeVexServer.Core.PageReference);
            arguments[0] = pageRef;
            m_privateObject.Invoke("SetBlogStart", parameterTypes, arguments);
        }

        /// <summary>
        /// The bool returned by the target arrives boxed, and the cast unboxes it to give the
        /// result.
        /// </summary>
        [Shadowing("IsImport@0")]
        public bool IsImport()
        {
            System.Type[] parameterTypes = new System.Type[0];
            object[] arguments = new object[0];
            return ((bool)((object)(m_privateObject.Invoke("IsImport", parameterTypes, arguments))));
        }
    }
}
