using System;
using System.Reflection;



namespace ICSWriter
{
    /// <summary>
    /// ICSException class used during ICS Error handling.
    /// </summary>
    class ICSWriterException :  Exception
    {
        //
        // Private members
        //
        //User Error Message
        private string f_Message;
        //Error code copy from the Error enumerator
        private int f_ErrorCode;


        //
        // Accessors
        //
        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The writer message.</value>
        public string WriterMessage
        {
            get
            {
                return f_Message;
            }
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public int ErrorCode
        {
            get
            {
                // 0 for free-text errors and for unknown codes; otherwise one of the ICSErrorCode
                // values.
                return f_ErrorCode;
            }
        }


        //
        // Constructors
        //
        /// <summary>
        /// Overloaded Constructor.
        /// </summary>
        /// <param name="p_Message">Message.</param>
        internal ICSWriterException(string p_Message)
        {
            // A StackFrame built with no arguments describes the current method, so the names
            // passed on are this constructor's own, not the thrower's.
            MethodBase objMethod = new System.Diagnostics.StackFrame().GetMethod();
            // Each construction writes one trace line naming this constructor before the message
            // is stored.
            Trace.TraceUse(true, Trace.BindCause(objMethod.DeclaringType.Assembly.GetName().Name, objMethod.DeclaringType.FullName, objMethod.Name));


            // ErrorCode stays 0 here, so a code of 0 marks a free-text message. The base Exception
            // gets no message, so readers should use WriterMessage rather than Message.
            this.f_Message = p_Message;
        }

        /// <summary>
        /// Overloaded Constructor.
        /// </summary>
        /// <param name="p_objErrorCode">P_obj error code.</param>
        internal ICSWriterException(ICSErrorCode p_objErrorCode)
        {
            // The trace is written before the switch, so an unknown code is still traced.
            MethodBase objMethod = new System.Diagnostics.StackFrame().GetMethod();
            Trace.TraceUse(true, Trace.BindCause(objMethod.DeclaringType.Assembly.GetName().Name, objMethod.DeclaringType.FullName, objMethod.Name));


            // The stored code is always the enum value just matched, so ErrorCode and
            // WriterMessage stay paired for the three known failures.
            switch (p_objErrorCode)  //The code copies the Error code into the private field
            {
                // The texts are fixed here; changing one changes what callers read from
                // WriterMessage for that code.
                case ICSErrorCode.PathNull:
                    this.f_Message = "Path is Null";
                    this.f_ErrorCode = (int)ICSErrorCode.PathNull;
                    break;
                case ICSErrorCode.ObjectNull:
                    this.f_Message = "Object is Null";
                    this.f_ErrorCode = (int)ICSErrorCode.ObjectNull;
                    break;
                case ICSErrorCode.FileNotSaved:
                    this.f_Message = "File Not Saved";
                    this.f_ErrorCode = (int)ICSErrorCode.FileNotSaved;
                    break;
                // Any other code leaves WriterMessage null and ErrorCode 0, so callers cannot tell
                // it apart from a free-text error.
                default:
                    break;
            }
        }
    }
}
