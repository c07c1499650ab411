/*
 * Wraps the native ADLogger class. Every method and property here is static and sends its message
 * to class_ptr, with no instance or superclass dispatch. The log level crosses as an unsigned
 * 32-bit value cast to and from AdalLogLevel, and NSLogging is read and written as a plain bool.
 * SetLogCallBack hands a managed delegate to native code as an Objective-C block that lives only
 * for the duration of the call.
 */
using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;

namespace AdalBinding {
	[Register ("ADLogger", true)]
	public class ADLogger : NSObject {
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr = Class.GetHandle ("ADLogger");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selGetLevel = "getLevel";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selGetNSLogging = "getNSLogging";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSetLevel_ = "setLevel:";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSetLogCallBack_ = "setLogCallBack:";
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSetNSLogging_ = "setNSLogging:";

		public override IntPtr ClassHandle => class_ptr;

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public ADLogger ()
			: base (NSObjectFlag.Empty)
		{
			// Decides whether init goes to this class's own implementation or, for a subclass from
			// another assembly, to the native superclass via SuperHandle.
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[BindingImpl (BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected ADLogger (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		[BindingImpl (BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal ADLogger (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selGetLevelHandle = Selector.GetHandle ("getLevel");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetLevel_Handle = Selector.GetHandle ("setLevel:");

		/// <summary>
		/// Casts the enum to uint for the 32-bit argument, and Level casts the returned value back.
		/// For example, an enum member with value 2 travels as 2u.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("setLevel:")]
		public static void SetLevel (AdalLogLevel logLevel)
		{
			if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
				global::ApiDefinition.Messaging.void_objc_msgSend_UInt32 (class_ptr, selSetLevel_Handle, (uint) logLevel);
			else
				global::ApiDefinition.Messaging.void_objc_msgSend_UInt32 (class_ptr, selSetLevel_Handle, (uint) logLevel);
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetLogCallBack_Handle = Selector.GetHandle ("setLogCallBack:");

		/// <summary>
		/// Passes callback to native code as a block built on the stack. SetupBlockUnsafe pairs the
		/// delegate with the trampoline handler that native code invokes, and the block's address
		/// is sent as a pointer argument.
		/// </summary>
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[Export ("setLogCallBack:")]
		public static unsafe void SetLogCallBack ([BlockProxy (typeof (ObjCRuntime.Trampolines.NIDLogCallback))] LogCallback callback)
		{
			// A null delegate throws ArgumentNullException before any block is built.
			if (callback == null)
				ObjCRuntime.ThrowHelper.ThrowArgumentNullException (nameof (callback));
			var block_callback = new BlockLiteral ();
			BlockLiteral *block_ptr_callback = &block_callback;
			block_callback.SetupBlockUnsafe (Trampolines.SDLogCallback.Handler, callback);

			if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (class_ptr, selSetLogCallBack_Handle, (IntPtr) block_ptr_callback);
			else
				global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (class_ptr, selSetLogCallBack_Handle, (IntPtr) block_ptr_callback);
			// Runs after the message returns and releases the stack block's hold on the delegate.
			// Native code that keeps the callback must have copied the block during the call,
			// because the stack memory is gone once this method returns.
			block_ptr_callback->CleanupBlock ();
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetNSLogging_Handle = Selector.GetHandle ("setNSLogging:");

		/// <summary>
		/// Sends the bool directly; the NSLogging property reads it through getNSLogging.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[Export ("setNSLogging:")]
		public static void SetNSLogging (bool nslogging)
		{
			if (global::ObjCRuntime.Runtime.IsARM64CallingConvention)
				global::ApiDefinition.Messaging.void_objc_msgSend_bool (class_ptr, selSetNSLogging_Handle, nslogging);
			else
				global::ApiDefinition.Messaging.void_objc_msgSend_bool (class_ptr, selSetNSLogging_Handle, nslogging);
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selGetNSLoggingHandle = Selector.GetHandle ("getNSLogging");

		/// <summary>
		/// Reads the level as uint and casts it to AdalLogLevel. A value with no named enum member
		/// still casts without error.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public static AdalLogLevel Level {
			[Export ("getLevel")]
			get {
				var ret = global::ObjCRuntime.Runtime.IsARM64CallingConvention ?
					(AdalLogLevel) global::ApiDefinition.Messaging.UInt32_objc_msgSend (class_ptr, selGetLevelHandle) :
					(AdalLogLevel) global::ApiDefinition.Messaging.UInt32_objc_msgSend (class_ptr, selGetLevelHandle);
				return ret;
			}
		}

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public static bool NSLogging {
			[Export ("getNSLogging")]
			get {
				var ret = global::ObjCRuntime.Runtime.IsARM64CallingConvention ?
					global::ApiDefinition.Messaging.bool_objc_msgSend (class_ptr, selGetNSLoggingHandle) :
					global::ApiDefinition.Messaging.bool_objc_msgSend (class_ptr, selGetNSLoggingHandle);
				return ret;
			}
		}
	}
}
