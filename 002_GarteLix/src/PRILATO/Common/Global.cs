namespace PRILATO.Common
{
    /// <summary>Where each report's extension files sit beside the add-in: Ext\&lt;report code&gt;\….</summary>
    public static class Global
    {
        public const string ExtDir = "Ext";
        /// <summary>Prompts of the older format.</summary>
        public const string PromptFileName = "Prompt.xml";
        /// <summary>Mapping file: {0} template name without extension, {1} version.</summary>
        public const string DocumentMapingFileName = "{0}_v{1}.rptmap";
        /// <summary>Document map (JSON): {0} template name without extension, {1} version.</summary>
        public const string DocumentMapFileName = "{0}_v{1}.docmap";
    }
}
