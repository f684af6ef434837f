using System;
using System.Collections.Generic;
using System.Reflection;
using NCalc;
using SELVANO.SELVANOSuite.NCalc;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Evaluates NCalc expressions. A function in an expression is the class of the same name in
    /// the namespace of the application setting "solutionspecificcustomfunctionsnamespace".
    /// </summary>
    public class ExpressionEngine
    {
        private IContextManager context;
        private string customFunctionsNamespace;
        // Function class by name, null for a name with none; looked up once per name.
        private Dictionary<string, Type> functionTypes = new Dictionary<string, Type>();

        public ExpressionEngine(IContextManager context)
        {
            this.context = context;
            this.customFunctionsNamespace = context.getMandatoryApplicationSetting("solutionspecificcustomfunctionsnamespace");
        }

        /// <summary>
        /// Evaluates the expression with the arguments as its parameters.
        /// </summary>
        public object evaluateExpressionAsObject(string expression, Dictionary<String, Object> arguments)
        {
            Expression ncalcExpression = new Expression(expression);
            foreach (KeyValuePair<String, Object> argument in arguments)
                ncalcExpression.Parameters[argument.Key] = argument.Value;
            ncalcExpression.EvaluateFunction += evaluateFunction;
            return ncalcExpression.Evaluate();
        }

        private void evaluateFunction(string name, FunctionArgs args)
        {
            // A name with no class is left to NCalc, which has its own functions (if, in, ...) and
            // throws "Function not found" naming any other.
            Type functionType;
            if (!this.functionTypes.TryGetValue(name, out functionType))
                this.functionTypes[name] = functionType = findFunctionType(name);
            if (functionType == null) return;

            CustomFunctionBase function;
            try
            {
                function = (CustomFunctionBase)Activator.CreateInstance(functionType, args, this.context);
            }
            catch (TargetInvocationException exception)
            {
                throw exception.InnerException;
            }
            args.Result = function.evaluate();
        }

        private Type findFunctionType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type functionType = assembly.GetType(this.customFunctionsNamespace + "." + name);
                if (functionType != null && typeof(CustomFunctionBase).IsAssignableFrom(functionType))
                    return functionType;
            }
            return null;
        }
    }
}
