/*
 * Shape of a JSON-RPC response whose result is carried as a string.
 */
namespace Models.JsonRpc
{
    public class JsonRpcResponse
    {
        public string jsonrpc { get; set; }
        public int id { get; set; }
        public string result { get; set; }

    }
}
