namespace LordaLin.Imms.Actions
{
    /// <summary>
    /// Represents an error that occurs when a response from a Production Cell endpoint cannot
    /// be deserialized.
    /// </summary>
    public sealed class ProductionCellDataDeserializationException : Exception
    {
        /// <summary>
        /// The Tasks endpoint suffix.
        /// </summary>
        public const string TasksEndpoint = "ProductionCell/Tasks";

        /// <summary>
        /// The SRWT endpoint suffix.
        /// </summary>
        public const string SrwtEndpoint = "ProductionCell/SRWT";

        /// <summary>
        /// Creates a new instance of <see cref="ProductionCellDataDeserializationException"/>.
        /// </summary>
        /// <param name="endpoint">The endpoint that produced the unparseable response.</param>
        /// <param name="message">A human-readable description of the failure.</param>
        /// <param name="innerException">The underlying exception, if any.</param>
        public ProductionCellDataDeserializationException(string endpoint, string message, Exception? innerException = null)
            : base(message, innerException)
        {
            // The message and inner exception may be anything, but a null endpoint is rejected
            // here so that Endpoint is never null for callers that read it.
            Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        }

        /// <summary>
        /// The endpoint that produced the unparseable response.
        /// </summary>
        public string Endpoint { get; }
    }
}
