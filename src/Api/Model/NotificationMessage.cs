namespace ValdeTec.Api.Model
{
    /// <summary>
    /// Notices shown to the user; the anomaly code is shown as a number.
    /// </summary>
    public static class NotificationMessage
    {
        public enum NetworkAnomalyType
        {
            None = 0,
        }
    }
}
