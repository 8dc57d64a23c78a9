namespace VASTRemote
{
    /// <summary>
    /// interfaced used for metric data
    /// </summary>
    public interface IMetric
    {
        /// <summary>
        /// Get the name of the metric
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Get the count of the metric, if count is valid
        /// </summary>
        /// <exception cref="MetricNotSupportedOperationException">thrown if count is not supported for the metric</exception>
        int Count { get; }

        /// <summary>
        /// Gets the current value of the metric
        /// </summary>
        /// <returns>an object of the current metric value</returns>
        object GetValue();
    }

    /// <summary>
    /// interface used for metric collecting capabilities
    /// </summary>
    public interface IMetrics
    {
        /// <summary>
        /// gets the existing metric, or creates a new one of the correct type if metric doesn't already exist
        /// </summary>
        /// <typeparam name="T">metric type</typeparam>
        /// <param name="name">metric name</param>
        /// <returns>null if fails to create and doesn't already exist, or metric</returns>
        Metric<T> GetMetric<T>(string name);

        /// <summary>
        /// add to the count metric, creating the metric if it didn't exist
        /// </summary>
        /// <param name="metricName">count metric</param>
        /// <param name="value">value to add to count</param>
        void AddCount(string metricName, long value);

        /// <summary>
        /// add to the time avg metric, creating the metric if it didn't exist
        /// </summary>
        /// <param name="metricName">time avg metric</param>
        /// <param name="value">time value to add</param>
        void AddTime(string metricName, double value);
    }
}
