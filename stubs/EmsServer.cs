// Stand-in for the EMS licence server that EMSWrapperV5 and HttpRequest call: a small server on loopback that
// refuses every request (401, with an EMS reply that says so). The port comes from the caller's setting.
using System;
using System.Net;
using System.Text;
using System.Threading;

public sealed class EmsServer : IDisposable
{
    readonly HttpListener m_Listener = new HttpListener();

    public EmsServer(string port)
    {
        m_Listener.Prefixes.Add("http://localhost:" + port + "/");
        m_Listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        byte[] refusal = Encoding.UTF8.GetBytes("{\"stat\":\"fail\",\"code\":\"401\",\"desc\":\"Request refused\"}");
        while (m_Listener.IsListening)
        {
            try
            {
                HttpListenerResponse response = m_Listener.GetContext().Response;
                response.StatusCode = 401;
                response.ContentType = "application/json";
                response.OutputStream.Write(refusal, 0, refusal.Length);
                response.Close();
            }
            catch (HttpListenerException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    public void Dispose()
    {
        m_Listener.Close();
    }
}
