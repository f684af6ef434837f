using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Base of the custom functions of expressions. The arguments are evaluated and checked
    /// against the number and the types that the function names.
    /// </summary>
    public abstract class CustomFunctionBase
    {
        protected IContextManager context;
        /// <summary>
        /// Evaluated arguments, as long as the list of types. An argument not given is null.
        /// </summary>
        protected object[] parameters;

        /// <param name="args">Arguments of the function call</param>
        /// <param name="context">Context of the run</param>
        /// <param name="required">How many arguments must be given</param>
        /// <param name="types">Type names of every argument the function accepts, in order</param>
        protected CustomFunctionBase(FunctionArgs args, IContextManager context, int required, string[] types)
        {
            this.context = context;
            string name = this.GetType().Name;
            if (args.Parameters.Length < required || args.Parameters.Length > types.Length)
                throw new Exception("Function " + name + " takes " + required + (required < types.Length ? " to " + types.Length : "") +
                    " arguments, " + args.Parameters.Length + " given.");

            this.parameters = new object[types.Length];
            object[] values = args.EvaluateParameters();
            for (int i = 0; i < values.Length; i++)
            {
                // null is allowed: the functions check for it.
                if (values[i] != null && values[i].GetType().Name != types[i])
                    throw new Exception("Function " + name + " argument " + (i + 1) + " must be " + types[i] + ", not " + values[i].GetType().Name + ".");
                this.parameters[i] = values[i];
            }
        }

        public abstract object evaluate();
    }
}
