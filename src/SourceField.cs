namespace Sage.Business.Transportation
{
    /// <summary>
    /// A source column that a target field reads, with an optional transformer of its own.
    /// </summary>
    public class SourceField
    {
        private string _name = "";
        private string _transformer = "";
        private string _transformerParams = "";

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string Transformer
        {
            get { return this._transformer; }
            set { this._transformer = value; }
        }

        public string TransformerParams
        {
            get { return this._transformerParams; }
            set { this._transformerParams = value; }
        }
    }
}
