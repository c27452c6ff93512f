// Stand-in for the Ipfs.Http.Client library (not served here): only the members IpfsLib calls.
// AddTextAsync posts the text as a multipart file to {host}/add, as the IPFS HTTP API expects.
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Ipfs.Http
{
    public class IpfsClient
    {
        public IpfsClient(string host)
        {
            FileSystem = new FileSystemApi(host);
        }

        public FileSystemApi FileSystem { get; }
    }

    public class FileSystemApi
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly string host;

        internal FileSystemApi(string host)
        {
            this.host = host;
        }

        public async Task<FileSystemNode> AddTextAsync(string text)
        {
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "file", "file");
                var response = await client.PostAsync(host + "/add", content);
                response.EnsureSuccessStatusCode();
                using (var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                {
                    return new FileSystemNode { Id = new Cid { Hash = json.RootElement.GetProperty("Hash").GetString() } };
                }
            }
        }
    }

    public class FileSystemNode
    {
        public Cid Id { get; set; }
    }

    public class Cid
    {
        public string Hash { get; set; }
    }
}
