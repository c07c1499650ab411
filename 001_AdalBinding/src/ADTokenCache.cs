/*
 * Binds the native ADTokenCache: serialising the cache to NSData and back, listing and removing
 * cached items, and attaching a cache delegate. Methods that can fail follow the Objective-C error
 * convention. A pointer initialised to zero is passed by reference, and the native method may
 * write an error object into it. After the call that pointer is wrapped as ADAuthenticationError
 * for the out parameter. As in the other bindings, IsDirectBinding chooses between messaging
 * Handle directly and messaging SuperHandle for subclasses from other assemblies.
 */
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;

namespace AdalBinding {
	[Register ("ADTokenCache", true)]
	public class ADTokenCache : NSObject {
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr = Class.GetHandle ("ADTokenCache");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selAllItems_ = "allItems:";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selDeserialize_Error_ = "deserialize:error:";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selRemoveItem_Error_ = "removeItem:error:";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSerialize = "serialize";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSetDelegate_ = "setDelegate:";

		public override IntPtr ClassHandle => class_ptr;

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public ADTokenCache ()
			: base (NSObjectFlag.Empty)
		{
			// Set first because it picks the target of the init message that follows; the pointer
			// init returns is the one kept.
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[BindingImpl (BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected ADTokenCache (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		[BindingImpl (BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal ADTokenCache (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selAllItems_Handle = Selector.GetHandle ("allItems:");

		/// <summary>
		/// Returns the cached items as a managed array, converted from the native array by
		/// CFArray.ArrayFromHandle. The error out parameter is filled after the call in every case.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("allItems:")]
		public virtual ADTokenCacheItem[] AllItems (out ADAuthenticationError error)
		{
			// Must start at zero, so that error comes out null when the native method writes
			// nothing here.
			IntPtr arg0 = IntPtr.Zero;
			ADTokenCacheItem[] ret;
			if (IsDirectBinding) {
				if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
					ret = CoreFoundation.CFArray.ArrayFromHandle<AdalBinding.ADTokenCacheItem> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend_ref_IntPtr (this.Handle, selAllItems_Handle, ref arg0));
				else
					ret = CoreFoundation.CFArray.ArrayFromHandle<AdalBinding.ADTokenCacheItem> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend_ref_IntPtr (this.Handle, selAllItems_Handle, ref arg0));
			} else {
				if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
					ret = CoreFoundation.CFArray.ArrayFromHandle<AdalBinding.ADTokenCacheItem> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper_ref_IntPtr (this.SuperHandle, selAllItems_Handle, ref arg0));
				else
					ret = CoreFoundation.CFArray.ArrayFromHandle<AdalBinding.ADTokenCacheItem> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper_ref_IntPtr (this.SuperHandle, selAllItems_Handle, ref arg0));
			}
			error = Runtime.GetNSObject<ADAuthenticationError> (arg0);
			return ret;
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selDeserialize_Error_Handle = Selector.GetHandle ("deserialize:error:");

		/// <summary>
		/// Loads cache contents from data and returns the native success flag. A null data is sent
		/// as a zero pointer rather than rejected, leaving the outcome to the native method.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("deserialize:error:")]
		public virtual bool Deserialize (NSData data, out ADAuthenticationError error)
		{
			var arg0 = data == null ? IntPtr.Zero : data.Handle;
			// Receives the native error pointer; if it stays zero, error comes out null.
			IntPtr arg1 = IntPtr.Zero;
			bool ret;
			if (IsDirectBinding) {
				if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
					ret = global::ApiDefinition.Messaging.bool_objc_msgSend_IntPtr_ref_IntPtr (this.Handle, selDeserialize_Error_Handle, arg0, ref arg1);
				else
					ret = global::ApiDefinition.Messaging.bool_objc_msgSend_IntPtr_ref_IntPtr (this.Handle, selDeserialize_Error_Handle, arg0, ref arg1);
			} else {
				if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
					ret = global::ApiDefinition.Messaging.bool_objc_msgSendSuper_IntPtr_ref_IntPtr (this.SuperHandle, selDeserialize_Error_Handle, arg0, ref arg1);
				else
					ret = global::ApiDefinition.Messaging.bool_objc_msgSendSuper_IntPtr_ref_IntPtr (this.SuperHandle, selDeserialize_Error_Handle, arg0, ref arg1);
			}
			error = Runtime.GetNSObject<ADAuthenticationError> (arg1);
			return ret;
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selRemoveItem_Error_Handle = Selector.GetHandle ("removeItem:error:");

		/// <summary>
		/// Unlike Deserialize, this rejects a missing item before any message is sent.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("removeItem:error:")]
		public virtual bool RemoveItem (ADTokenCacheItem item, out ADAuthenticationError error)
		{

			var arg0 = item == null ? IntPtr.Zero : item.Handle;
			// Checks the handle rather than the reference, so a null item and an item whose native
			// handle is zero, such as a disposed one, both throw ArgumentNullException.
			if (arg0 == IntPtr.Zero)
				throw new ArgumentNullException ("item");
			IntPtr arg1 = IntPtr.Zero;
			bool ret;
			if (IsDirectBinding) {
				if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
					ret = global::ApiDefinition.Messaging.bool_objc_msgSend_IntPtr_ref_IntPtr (this.Handle, selRemoveItem_Error_Handle, arg0, ref arg1);
				else
					ret = global::ApiDefinition.Messaging.bool_objc_msgSend_IntPtr_ref_IntPtr (this.Handle, selRemoveItem_Error_Handle, arg0, ref arg1);
			} else {
				if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
					ret = global::ApiDefinition.Messaging.bool_objc_msgSendSuper_IntPtr_ref_IntPtr (this.SuperHandle, selRemoveItem_Error_Handle, arg0, ref arg1);
				else
					ret = global::ApiDefinition.Messaging.bool_objc_msgSendSuper_IntPtr_ref_IntPtr (this.SuperHandle, selRemoveItem_Error_Handle, arg0, ref arg1);
			}

			error = Runtime.GetNSObject<ADAuthenticationError> (arg1);
			return ret;
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetDelegate_Handle = Selector.GetHandle ("setDelegate:");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("setDelegate:")]
		public virtual void SetDelegate (ADTokenCacheDelegate @delegate)
		{

			// Null is allowed and sent to the native side as a zero pointer. There is no matching
			// getter on this type.
			var arg0 = @delegate == null ? IntPtr.Zero : @delegate.Handle;
			if (IsDirectBinding) {
				if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
					global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDelegate_Handle, arg0);
				else
					global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDelegate_Handle, arg0);
			} else {
				if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
					global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDelegate_Handle, arg0);
				else
					global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDelegate_Handle, arg0);
			}
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSerializeHandle = Selector.GetHandle ("serialize");

		/// <summary>
		/// Exposed as a property, but each read sends serialize again and wraps the NSData it
		/// returns; nothing is kept on the managed side.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual NSData Serialize {
			[Export ("serialize")]
			get {
				NSData ret;
				if (IsDirectBinding) {
					ret = global::ObjCRuntime.Runtime.IsARM64CallingConvention ?
						global::ObjCRuntime.Runtime.GetNSObject<NSData> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selSerializeHandle)) :
						global::ObjCRuntime.Runtime.GetNSObject<NSData> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selSerializeHandle));
				} else {
					ret = global::ObjCRuntime.Runtime.IsARM64CallingConvention ?
						global::ObjCRuntime.Runtime.GetNSObject<NSData> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSerializeHandle)) :
						global::ObjCRuntime.Runtime.GetNSObject<NSData> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSerializeHandle));
				}
				return ret;
			}
		}
	}
}
