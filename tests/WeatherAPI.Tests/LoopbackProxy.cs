using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace WeatherAPI.Tests
{
    /// <summary>
    /// A loopback HTTP listener set as the default web proxy, so the library's fixed service URLs
    /// reach it unchanged. It answers each absolute URL with the body a test gave Answer, and an
    /// unknown URL with 404.
    /// </summary>
    sealed class LoopbackProxy
    {
        public static readonly LoopbackProxy Instance = new LoopbackProxy();

        private readonly Dictionary<string, string> m_Answers = new Dictionary<string, string>();
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);

        private LoopbackProxy()
        {
            m_Listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port);
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                using (TcpClient client = await m_Listener.AcceptTcpClientAsync())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string szUrl = reader.ReadLine().Split(' ')[1];
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    string szBody;
                    lock (m_Answers)
                        m_Answers.TryGetValue(szUrl, out szBody);
                    byte[] body = Encoding.UTF8.GetBytes(szBody ?? "");
                    string szHead = (szBody == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") +
                        "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length +
                        "\r\nConnection: close\r\n\r\n";
                    byte[] head = Encoding.ASCII.GetBytes(szHead);
                    await stream.WriteAsync(head, 0, head.Length);
                    await stream.WriteAsync(body, 0, body.Length);
                }
            }
        }

        /// <summary>Replaces every answer with the given URL and body pairs.</summary>
        public void Answer(params string[] urlsAndBodies)
        {
            lock (m_Answers)
            {
                m_Answers.Clear();
                for (int i = 0; i < urlsAndBodies.Length; i += 2)
                    m_Answers[urlsAndBodies[i]] = urlsAndBodies[i + 1];
            }
        }
    }
}
