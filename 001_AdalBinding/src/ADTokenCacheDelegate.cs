/*
 * Binds a native cache-delegate protocol as an abstract managed model class: a subclass overrides
 * four abstract methods, each exported under its native selector and passed the ADTokenCache
 * involved, while the constructors attach the managed object to a native instance.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AdalBinding
{
	// @protocol ADTokenCacheDelegate
	[Protocol]
	[Register ("ADTokenCacheDelegate", false)]
	[Model]
	public abstract class ADTokenCacheDelegate : NSObject, IADTokenCacheDelegate, INativeObject, IDisposable
	{
		[Export("init"), BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected ADTokenCacheDelegate () : base (NSObjectFlag.Empty)
		{
			// Marked as not a direct binding so messages go through the superclass, which matches
			// the msgSendSuper call below.
			this.IsDirectBinding = false;
			// Sends init to the superclass and adopts the returned native pointer as this object's
			// handle.
			InitializeHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle("init")), "init");
		}
		
		/// <summary>
		/// Wraps a native object that already exists, so no init message is sent.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal ADTokenCacheDelegate (nint handle) : base (handle)
		{
			this.IsDirectBinding = false;
		}
		
		/// <summary>
		/// Skips native allocation, leaving handle setup to a derived constructor.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected ADTokenCacheDelegate (NSObjectFlag t) : base (t)
		{
			this.IsDirectBinding = false;
		}
		// @required - (void) willAccessCache: (ADTokenCache *) cache;
		[Export ("willAccessCache:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public abstract void WillAccessCache (ADTokenCache cache);



		// @required - (void) didAccessCache: (ADTokenCache *) cache;
		[Export ("didAccessCache:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public abstract void DidAccessCache (ADTokenCache cache);



		// @required - (void) willWriteCache: (ADTokenCache *) cache;
		[Export ("willWriteCache:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public abstract void WillWriteCache (ADTokenCache cache);



		// @required - (void) didWriteCache: (ADTokenCache *) cache;
		[Export ("didWriteCache:")]
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public abstract void DidWriteCache (ADTokenCache cache);
	}
}
