// Stands in for the snapshot upload server the game posts to (http://snapshots.example/share.php): a small HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public class SnapshotUploadServer : IDisposable
{
    public const int MaxBodyBytes = 16 * 1024 * 1024;
    public const int MaxHeaderBytes = 16 * 1024;

    private readonly string folder;
    private readonly TcpListener listener;
    private readonly Task acceptLoop;
    private volatile bool stopped;

    public SnapshotUploadServer(string folder, int port = 0)
    {
        this.folder = folder;
        Directory.CreateDirectory(folder);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        acceptLoop = Task.Run(AcceptLoop);
    }

    public string Address { get; private set; }

    public void Dispose()
    {
        if (stopped)
        {
            return;
        }
        stopped = true;
        listener.Stop();
        try
        {
            acceptLoop.Wait(2000);
        }
        catch (AggregateException)
        {
        }
    }

    private void AcceptLoop()
    {
        while (!stopped)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return;
            }
            Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                client.ReceiveTimeout = 10000;
                client.SendTimeout = 10000;
                NetworkStream stream = client.GetStream();
                int status;
                string answer = Handle(stream, out status);
                byte[] body = Encoding.UTF8.GetBytes(answer);
                string head = "HTTP/1.1 " + status + " " + (status == 200 ? "OK" : "Error") + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                    + body.Length + "\r\nConnection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);
            }
            catch (Exception)
            {
            }
        }
    }

    private string Handle(NetworkStream stream, out int status)
    {
        MemoryStream buffer = new MemoryStream();
        byte[] chunk = new byte[8192];
        int headerEnd = -1;
        while (headerEnd < 0)
        {
            int read = stream.Read(chunk, 0, chunk.Length);
            if (read <= 0)
            {
                status = 400;
                return "incomplete request";
            }
            buffer.Write(chunk, 0, read);
            headerEnd = IndexOf(buffer.GetBuffer(), (int)buffer.Length, Encoding.ASCII.GetBytes("\r\n\r\n"), 0);
            if (headerEnd < 0 && buffer.Length > MaxHeaderBytes)
            {
                status = 431;
                return "headers too large";
            }
        }
        string[] lines = Encoding.ASCII.GetString(buffer.GetBuffer(), 0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.None);
        string[] requestLine = lines[0].Split(' ');
        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 1; i < lines.Length; i++)
        {
            int colon = lines[i].IndexOf(':');
            if (colon > 0)
            {
                headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
        }
        if (requestLine.Length < 2 || requestLine[0] != "POST")
        {
            status = 405;
            return "only POST";
        }
        if (requestLine[1].Split('?')[0] != "/share.php")
        {
            status = 404;
            return "not found";
        }
        string value;
        long length;
        if (!headers.TryGetValue("Content-Length", out value) || !long.TryParse(value, out length) || length < 0)
        {
            status = 411;
            return "length required";
        }
        if (length > MaxBodyBytes)
        {
            status = 413;
            return "too large";
        }
        if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
        {
            byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
            stream.Write(cont, 0, cont.Length);
        }
        byte[] body = new byte[length];
        int have = (int)Math.Min(length, buffer.Length - headerEnd - 4);
        Array.Copy(buffer.GetBuffer(), headerEnd + 4, body, 0, have);
        while (have < length)
        {
            int read = stream.Read(body, have, (int)length - have);
            if (read <= 0)
            {
                status = 400;
                return "incomplete body";
            }
            have += read;
        }
        string boundary = null;
        if (headers.TryGetValue("Content-Type", out value))
        {
            foreach (string item in value.Split(';'))
            {
                string part = item.Trim();
                if (part.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                {
                    boundary = part.Substring(9).Trim('"');
                }
            }
        }
        byte[] file = boundary == null ? null : FindFilePart(body, boundary);
        if (file == null)
        {
            status = 400;
            return "no file field";
        }
        string id = Guid.NewGuid().ToString("N");
        File.WriteAllBytes(Path.Combine(folder, id + ".jpg"), file);
        status = 200;
        return id;
    }

    private static byte[] FindFilePart(byte[] body, string boundary)
    {
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        int start = IndexOf(body, body.Length, delimiter, 0);
        while (start >= 0)
        {
            int partStart = start + delimiter.Length;
            int next = IndexOf(body, body.Length, delimiter, partStart);
            if (next < 0)
            {
                return null;
            }
            int headerEnd = IndexOf(body, next, headEnd, partStart);
            if (headerEnd >= 0)
            {
                string partHeaders = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
                if (IsFileField(partHeaders))
                {
                    int dataStart = headerEnd + 4;
                    int dataEnd = next - 2;
                    byte[] data = new byte[Math.Max(0, dataEnd - dataStart)];
                    Array.Copy(body, dataStart, data, 0, data.Length);
                    return data;
                }
            }
            start = next;
        }
        return null;
    }

    private static bool IsFileField(string partHeaders)
    {
        foreach (string line in partHeaders.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            foreach (string item in line.Split(';'))
            {
                string part = item.Trim();
                if (part.StartsWith("name=", StringComparison.OrdinalIgnoreCase) && part.Substring(5).Trim('"') == "file")
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static int IndexOf(byte[] data, int count, byte[] needle, int from)
    {
        for (int i = from; i <= count - needle.Length; i++)
        {
            int j = 0;
            while (j < needle.Length && data[i + j] == needle[j])
            {
                j++;
            }
            if (j == needle.Length)
            {
                return i;
            }
        }
        return -1;
    }
}
