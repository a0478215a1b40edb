using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// A target column and the source fields and transformer that give its value.
    /// </summary>
    public class TargetField
    {
        private string _name = "";
        private bool _mapped;
        private string _transformer = "";
        private string _transformerParams = "";
        private Collection<SourceField> _sourceCollection = new Collection<SourceField>();

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// An unmapped field keeps the default value of a new row.
        /// </summary>
        public bool Mapped
        {
            get { return this._mapped; }
            set { this._mapped = value; }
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

        public Collection<SourceField> SourceCollection
        {
            get { return this._sourceCollection; }
        }

        /// <summary>
        /// One line naming the target field and its sources, for the log.
        /// </summary>
        public string AtAGlance
        {
            get
            {
                List<string> sources = new List<string>();
                foreach (SourceField field in this._sourceCollection)
                    sources.Add(field.Name);
                return string.Format(CultureInfo.CurrentCulture, @"{0} from {1}", this._name, string.Join(", ", sources.ToArray()));
            }
        }
    }
}
