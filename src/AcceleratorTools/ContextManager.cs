using System;
using System.Collections.Generic;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Gives the parts of an application run access to its settings, logger, modelling client
    /// and expression engine.
    /// </summary>
    public interface IContextManager : IDisposable
    {
        ILogger getLogger();
        string getOptionalApplicationSetting(string name);
        string getMandatoryApplicationSetting(string name);
        ModellingClient getModellingClient();
        ExpressionEngine getExpressionEngine();
    }

    /// <summary>
    /// Context of one application run, built from its application settings. The logger is set
    /// by the extending context manager.
    /// </summary>
    public class ContextManager : IContextManager
    {
        protected ILogger logger;
        private Dictionary<string, string> applicationSettings;
        private ModellingClient modellingClient;
        private ExpressionEngine expressionEngine;

        public ContextManager(Dictionary<string, string> applicationSettings)
        {
            this.applicationSettings = applicationSettings;
        }

        public ILogger getLogger()
        {
            return this.logger;
        }

        /// <summary>
        /// Returns the setting, or null when it is not defined.
        /// </summary>
        public string getOptionalApplicationSetting(string name)
        {
            string value;
            return this.applicationSettings.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Returns the setting, and throws when it is not defined.
        /// </summary>
        public string getMandatoryApplicationSetting(string name)
        {
            string value = getOptionalApplicationSetting(name);
            if (value == null)
                throw new Exception("Mandatory application setting \"" + name + "\" is not defined.");
            return value;
        }

        public ModellingClient getModellingClient()
        {
            if (this.modellingClient == null) this.modellingClient = new ModellingClient();
            return this.modellingClient;
        }

        public ExpressionEngine getExpressionEngine()
        {
            if (this.expressionEngine == null) this.expressionEngine = new ExpressionEngine(this);
            return this.expressionEngine;
        }

        /// <summary>
        /// Ends the run: closes the log file.
        /// </summary>
        public void Dispose()
        {
            if (this.logger is IDisposable) ((IDisposable)this.logger).Dispose();
        }
    }
}
