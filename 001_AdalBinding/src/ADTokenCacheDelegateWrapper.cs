/*
 * Lets managed code call the four cache-notification methods on a native object that is known only
 * to implement IADTokenCacheDelegate. Each method rejects a null cache, then sends its selector
 * with the cache's handle straight to this.Handle through objc_msgSend. There is no superclass
 * path, and the selector is looked up on every call instead of being cached in a static field.
 */
using System;
using System.Diagnostics;
using ObjCRuntime;
using Foundation;

namespace AdalBinding {
	/// <summary>Used internally.</summary>
	/// <remarks><para>When an object implementing an interface is returned to Xamarin.Mac, the system constructs </para>
	///          <para>an instance of this class so that the method calls can be forwarded properly.</para></remarks>
	sealed class ADTokenCacheDelegateWrapper : BaseWrapper, IADTokenCacheDelegate {
		/// <summary>
		/// Preserve with Conditional keeps this constructor whenever the linker keeps the type, so
		/// the wrapper can still be built through it. The handle and owns values are handed to
		/// BaseWrapper unchanged.
		/// </summary>
		[Preserve (Conditional = true)]
		public ADTokenCacheDelegateWrapper (IntPtr handle, bool owns)
			: base (handle, owns)
		{
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("willAccessCache:")]
		public void WillAccessCache (ADTokenCache cache)
		{
			// Null is rejected here because cache.Handle is read on the next line.
			if (cache == null)
				throw new ArgumentNullException ("cache");
			var arg0 = cache.Handle;
			if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, global::ObjCRuntime.Selector.GetHandle ("willAccessCache:"), arg0);
			else
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, global::ObjCRuntime.Selector.GetHandle ("willAccessCache:"), arg0);
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("didAccessCache:")]
		public void DidAccessCache (ADTokenCache cache)
		{
			if (cache == null)
				throw new ArgumentNullException ("cache");
			var arg0 = cache.Handle;
			if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, global::ObjCRuntime.Selector.GetHandle ("didAccessCache:"), arg0);
			else
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, global::ObjCRuntime.Selector.GetHandle ("didAccessCache:"), arg0);
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("willWriteCache:")]
		public void WillWriteCache (ADTokenCache cache)
		{
			// The write notifications follow the same pattern as the access pair above; only the
			// selector differs.
			if (cache == null)
				throw new ArgumentNullException ("cache");
			var arg0 = cache.Handle;
			if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, global::ObjCRuntime.Selector.GetHandle ("willWriteCache:"), arg0);
			else
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, global::ObjCRuntime.Selector.GetHandle ("willWriteCache:"), arg0);
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("didWriteCache:")]
		public void DidWriteCache (ADTokenCache cache)
		{
			if (cache == null)
				throw new ArgumentNullException ("cache");
			var arg0 = cache.Handle;
			if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, global::ObjCRuntime.Selector.GetHandle ("didWriteCache:"), arg0);
			else
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, global::ObjCRuntime.Selector.GetHandle ("didWriteCache:"), arg0);
		}

	}
}
