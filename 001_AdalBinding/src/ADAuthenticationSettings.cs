/*
 * Exposes the native ADAuthenticationSettings class to managed code as an NSObject subclass whose
 * properties forward to Objective-C messages. Every accessor picks a message target from
 * IsDirectBinding, which each constructor sets before any message is sent. Objects whose type
 * comes from this assembly message Handle through objc_msgSend. Subclasses defined in another
 * assembly message SuperHandle through objc_msgSendSuper, so the native implementation of this
 * class runs instead of the subclass override. SharedInstance sends a class message to class_ptr
 * and wraps the pointer it gets back. DefaultStorageDelegate is a typed layer over
 * WeakDefaultStorageDelegate, which does the actual messaging.
 */
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;

namespace AdalBinding {
	[Register ("ADAuthenticationSettings", true)]
	public class ADAuthenticationSettings : NSObject {
		/// <summary>
		/// Native class handle, looked up once by name. ClassHandle returns it, and the static
		/// SharedInstance getter sends its class message to it.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr = Class.GetHandle ("ADAuthenticationSettings");

		/// <summary>
		/// Selector names as plain strings; the handle fields further down are resolved from the
		/// same names with Selector.GetHandle.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selDefaultStorageDelegate = "defaultStorageDelegate";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selExpirationBuffer = "expirationBuffer";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selRequestTimeOut = "requestTimeOut";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSetDefaultStorageDelegate_ = "setDefaultStorageDelegate:";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSetExpirationBuffer_ = "setExpirationBuffer:";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSetRequestTimeOut_ = "setRequestTimeOut:";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSharedInstance = "sharedInstance";

		/// <summary>
		/// Tells the base NSObject which native class this managed type stands for.
		/// </summary>
		public override IntPtr ClassHandle => class_ptr;

		/// <summary>
		/// The base call with NSObjectFlag.Empty leaves initialisation to this body. The body sends
		/// init and stores the pointer init returns, because init may hand back a different object
		/// than the one it was sent to.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public ADAuthenticationSettings ()
			: base (NSObjectFlag.Empty)
		{
			// Must be set before the init message below, because it decides where init is sent. A
			// subclass from another assembly gets false.
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				// For a subclass from another assembly, SuperHandle with objc_msgSendSuper runs
				// the native init of ADAuthenticationSettings rather than an override in that
				// subclass.
				InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		/// <summary>
		/// For subclasses that run their own native initialisation; only the binding mode is
		/// decided here and no message is sent.
		/// </summary>
		[BindingImpl (BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected ADAuthenticationSettings (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps a native object that already exists, such as the pointer SharedInstance gets back.
		/// IsDirectBinding is worked out the same way as in the other constructors.
		/// </summary>
		[BindingImpl (BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal ADAuthenticationSettings (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		/// <summary>
		/// Selector handles are resolved once when the type is first used, so accessors pass a
		/// cached pointer instead of looking the name up on every call.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selDefaultStorageDelegateHandle = Selector.GetHandle ("defaultStorageDelegate");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetDefaultStorageDelegate_Handle = Selector.GetHandle ("setDefaultStorageDelegate:");

		/// <summary>
		/// Typed view of WeakDefaultStorageDelegate. Because of the as cast, the getter returns
		/// null both when no delegate is set and when the native delegate is not an
		/// ADTokenCacheDelegate.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public ADTokenCacheDelegate DefaultStorageDelegate {
			get {
				NSObject ret = WeakDefaultStorageDelegate;
				return ret as ADTokenCacheDelegate;
			}
			// Setting null passes through to the weak setter, which sends a zero pointer.
			set {
				NSObject obj = value;
				if (value != null && obj == null)
					throw new ArgumentException ("The object passed of type " + value.GetType () + " does not derive from NSObject");
				WeakDefaultStorageDelegate = obj;
			}
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selExpirationBufferHandle = Selector.GetHandle ("expirationBuffer");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetExpirationBuffer_Handle = Selector.GetHandle ("setExpirationBuffer:");

		/// <summary>
		/// Unsigned 32-bit value read and written with the expirationBuffer and
		/// setExpirationBuffer: messages, so any value from 0 to 4294967295 passes through
		/// unchanged.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual uint ExpirationBuffer {
			[Export ("expirationBuffer")]
			get {
				if (IsDirectBinding) {
					// Both branches of the calling-convention test call the same helper, so the
					// result depends only on IsDirectBinding.
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						return global::ApiDefinition.Messaging.UInt32_objc_msgSend (this.Handle, selExpirationBufferHandle);
					else
						return global::ApiDefinition.Messaging.UInt32_objc_msgSend (this.Handle, selExpirationBufferHandle);
				} else {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						return global::ApiDefinition.Messaging.UInt32_objc_msgSendSuper (this.SuperHandle, selExpirationBufferHandle);
					else
						return global::ApiDefinition.Messaging.UInt32_objc_msgSendSuper (this.SuperHandle, selExpirationBufferHandle);
				}
			}
			[Export ("setExpirationBuffer:")]
			set {
				if (IsDirectBinding) {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						global::ApiDefinition.Messaging.void_objc_msgSend_UInt32 (this.Handle, selSetExpirationBuffer_Handle, (uint) value);
					else
						global::ApiDefinition.Messaging.void_objc_msgSend_UInt32 (this.Handle, selSetExpirationBuffer_Handle, (uint) value);
				} else {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_UInt32 (this.SuperHandle, selSetExpirationBuffer_Handle, (uint) value);
					else
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_UInt32 (this.SuperHandle, selSetExpirationBuffer_Handle, (uint) value);
				}
			}
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selRequestTimeOutHandle = Selector.GetHandle ("requestTimeOut");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetRequestTimeOut_Handle = Selector.GetHandle ("setRequestTimeOut:");

		/// <summary>
		/// Signed 32-bit counterpart of ExpirationBuffer, read and written through requestTimeOut
		/// and setRequestTimeOut:. No range check is made here, so a negative value reaches the
		/// native setter as given.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual int RequestTimeOut {
			[Export ("requestTimeOut")]
			get {
				if (IsDirectBinding) {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						return global::ApiDefinition.Messaging.int_objc_msgSend (this.Handle, selRequestTimeOutHandle);
					else
						return global::ApiDefinition.Messaging.int_objc_msgSend (this.Handle, selRequestTimeOutHandle);
				} else {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						return global::ApiDefinition.Messaging.int_objc_msgSendSuper (this.SuperHandle, selRequestTimeOutHandle);
					else
						return global::ApiDefinition.Messaging.int_objc_msgSendSuper (this.SuperHandle, selRequestTimeOutHandle);
				}
			}
			[Export ("setRequestTimeOut:")]
			set {
				if (IsDirectBinding) {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						global::ApiDefinition.Messaging.void_objc_msgSend_int (this.Handle, selSetRequestTimeOut_Handle, (int) value);
					else
						global::ApiDefinition.Messaging.void_objc_msgSend_int (this.Handle, selSetRequestTimeOut_Handle, (int) value);
				} else {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selSetRequestTimeOut_Handle, (int) value);
					else
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selSetRequestTimeOut_Handle, (int) value);
				}
			}
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSharedInstanceHandle = Selector.GetHandle ("sharedInstance");

		/// <summary>
		/// Static because it sends sharedInstance to the class itself (class_ptr) rather than to an
		/// instance. GetNSObject returns the managed wrapper already tied to that native pointer if
		/// there is one, or creates one.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public static ADAuthenticationSettings SharedInstance {
			[Export ("sharedInstance")]
			get {
				var ret = global::ObjCRuntime.Runtime.IsARM64CallingConvention ?
					global::ObjCRuntime.Runtime.GetNSObject<ADAuthenticationSettings> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (class_ptr, selSharedInstanceHandle)) :
					global::ObjCRuntime.Runtime.GetNSObject<ADAuthenticationSettings> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (class_ptr, selSharedInstanceHandle));
				return ret;
			}
		}

		/// <summary>
		/// Untyped delegate property that does the messaging for DefaultStorageDelegate. The getter
		/// returns whatever NSObject wrapper matches the native pointer, so callers that need the
		/// protocol type must cast.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual NSObject WeakDefaultStorageDelegate {
			[Export ("defaultStorageDelegate", ArgumentSemantic.Copy)]
			get {
				NSObject ret;
				if (IsDirectBinding) {
					ret = global::ObjCRuntime.Runtime.IsARM64CallingConvention ?
						global::ObjCRuntime.Runtime.GetNSObject (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selDefaultStorageDelegateHandle)) :
						global::ObjCRuntime.Runtime.GetNSObject (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selDefaultStorageDelegateHandle));
				} else {
					ret = global::ObjCRuntime.Runtime.IsARM64CallingConvention ?
						global::ObjCRuntime.Runtime.GetNSObject (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selDefaultStorageDelegateHandle)) :
						global::ObjCRuntime.Runtime.GetNSObject (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selDefaultStorageDelegateHandle));
				}
				return ret;
			}
			[Export ("setDefaultStorageDelegate:", ArgumentSemantic.Copy)]
			set {
				// A null value is sent as a zero pointer (nil) to the native setter rather than
				// throwing.
				var arg0 = value == null ? IntPtr.Zero : value.Handle;
				if (IsDirectBinding) {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDefaultStorageDelegate_Handle, arg0);
					else
						global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDefaultStorageDelegate_Handle, arg0);
				} else {
					if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDefaultStorageDelegate_Handle, arg0);
					else
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDefaultStorageDelegate_Handle, arg0);
				}
			}
		}
	}
}
