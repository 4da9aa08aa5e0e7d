namespace DBWedgeLib.Models.DataSinks.Results
{
    /// <summary>
    /// Wrapper class for jobs data sink process results
    /// </summary>
    public class SinkResultData
    {
        /// <summary>
        /// Empty defaults keep a name or outcome that was never set from being null.
        /// </summary>
        public virtual string SinkName { get; set; } = string.Empty;
        public virtual bool IsSuccess { get; set; }
        public virtual string OutcomeDesc { get; set; } = string.Empty;
    }
}
