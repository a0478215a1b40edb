namespace Sage.Business.Transportation
{
    /// <summary>
    /// Converts source values into a target value; named in a map by its assembly-qualified type name.
    /// </summary>
    public interface ITransformer
    {
        /// <summary>
        /// Called once when the transformer is loaded, with the engine that will call it.
        /// </summary>
        void Initialize(ITransformInformation information);

        /// <summary>
        /// Returns the value for a field, from one source value or from all the source values of a target field.
        /// </summary>
        /// <param name="parameters">The TransformerParams given in the map.</param>
        /// <param name="values">The source values.</param>
        object Transform(string parameters, params object[] values);
    }
}
