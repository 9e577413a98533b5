namespace ZalveLix.Models
{
    /// <summary>
    /// A multi-control session: one websocket link per phone.
    /// </summary>
    public class MultiControlModel
    {
        public string sessionId { get; set; } = "";
        public List<string> links { get; set; } = [];
    }
}
