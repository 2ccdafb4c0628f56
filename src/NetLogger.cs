/*
 * Streams Unity log output over TCP to one connected viewer. Awake subscribes to the threaded log
 * event and starts a listener; Update accepts a pending connection when no connected sink exists,
 * and the messages buffered while nobody was connected are then replayed. Each Sink keeps one
 * asynchronous send in flight at a time, and the completion callback dequeues the next message.
 * ClientJob carries a result from a socket callback to a delegate that Poll runs.
 */
using System;
using System.Net;
using System.Text;
using System.Collections;
using UnityEngine;
using System.Net.Sockets;
using System.Collections.Generic;

public class NetLogger : MonoBehaviour
{
	private TcpListener listener;
	private Sink currentSink;

    private IJob currentJob;
    private List<Msg> backlog = new List<Msg>();
    
    private static NetLogger logger;

    private delegate void OnClientFunc(TcpClient client);

    private struct Msg
    {
        public string cond, stack;
        public LogType type;

        public Msg(string cond, string stack, LogType type)
        {
            this.cond = cond;
            this.stack = stack;
            this.type = type;
        }
    }
    private interface IJob
    {
        bool Poll();
        void Cancel();
    }

    private class Sink
    {
        private Queue<String> backlog = new Queue<String>();
        /// <summary>
        /// True while an asynchronous send is in flight; it is read and written under the backlog
        /// lock together with the queue.
        /// </summary>
        private bool sending;

        private TcpClient client;

        public Sink(TcpClient client)
        {
            this.client = client;
        }

        public bool Connected
        {
            get { return client.Connected; }
        }

        private void SendDone(TcpClient client)
        {
            SendNext();
        }

        private IJob DoSend(String data)
        {
            // Each message is wrapped as "<!" + data + "\n!>", so "hi" is sent as "<!hi\n!>" in
            // UTF-8.
            return NetLogger.BeginSendData(client, "<!" + data + "\n!>", SendDone);
        }

        /// <summary>
        /// Runs on the send-completion path: it sends the next queued message, or clears sending
        /// when the queue is empty so that the next Send starts a new chain.
        /// </summary>
        private IJob SendNext()
        {
            lock(backlog)
            {
                if (backlog.Count > 0)
                    return DoSend(backlog.Dequeue());
                sending = false;
            }

            return null;
        }

        public void Send(String data)
        {
            lock(backlog)
            {
                // While a send is pending, new messages are queued, and SendNext sends them in
                // order.
                if (sending)
                {

                    backlog.Enqueue(data);
                    return;
                }

                sending = true;
                DoSend(data);
            }
        }
    }

    private class ClientJob : IJob
    {
        private OnClientFunc onDone;
        private TcpClient result;

        public ClientJob(OnClientFunc onDone)
        {
            this.onDone = onDone;
        }

        public void SendResult(TcpClient client)
        {
            result = client;
        }

        public void Cancel()
        {
            if (onDone != null)
            {
                lock (onDone)
                {
                    onDone = null;
                }
            }
        }

        /// <summary>
        /// Returns false until SendResult has stored a client; then it runs the callback once,
        /// clearing it first so later polls do not repeat it, and returns true.
        /// </summary>
        public bool Poll()
        {
            if (result != null)
            {
                if (onDone != null)
                {
                    lock(onDone)
                    {
                        var callback = onDone;
                        onDone = null;

                        if (callback != null)
                            callback(result);
                    }
                }

                return true;
            }

            return false;
        }
    }

    private class SearchJobState
    {
        public ClientJob job;
        public TcpListener listener;

        public SearchJobState(ClientJob job, TcpListener listener)
        {
            this.job = job;
            this.listener = listener;
        }
    }

    private class WriteJobState
    {
        public ClientJob job;
        public TcpClient client;

        public WriteJobState(ClientJob job, TcpClient client)
        {
            this.job = job;
            this.client = client;
        }
    }

    private static ClientJob DoBeginAcceptTcpClient(TcpListener listener, OnClientFunc onDone)
    {
        Debug.Log("NetLogger waiting for connection on " + listener.LocalEndpoint);

        ClientJob job = new ClientJob(onDone);

        SearchJobState state = new SearchJobState(job, listener);
        listener.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClientCallback), state);

        return job;
    }

    private static void DoAcceptTcpClientCallback(IAsyncResult ar)
    {
        var state = (SearchJobState)ar.AsyncState;

        TcpListener listener = state.listener;
        TcpClient client = listener.EndAcceptTcpClient(ar);

        Debug.Log("HELLOOO");

        state.job.SendResult(client);
    }

    private static ClientJob BeginSendData(TcpClient client, String data, OnClientFunc onDone)
    {
        byte[] byteData = Encoding.UTF8.GetBytes(data);
        ClientJob job = new ClientJob(onDone);

        WriteJobState state = new WriteJobState(job, client);

        try
        {
            // If BeginSend throws, the client is closed and the returned job never receives a
            // result, so its callback never runs.
            client.Client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendDataCallback), state);
        }
        catch (Exception)
        {
            client.Close();
        }

        return job;
    }

    private static void SendDataCallback(IAsyncResult ar)
    {
        var state = (WriteJobState)ar.AsyncState;

        try
        {
            state.client.Client.EndSend(ar);
        }
        catch (Exception)
        {
            state.client.Close();
            return;
        }
        // Poll is called right here on the completion callback, which runs the Sink's SendDone and
        // so chains the next queued send.
        state.job.SendResult(state.client);
        state.job.Poll();
    }

    private void GotClient(TcpClient client)
    {
        // The sink is assigned before the replay, so the replayed messages go out through it
        // instead of being buffered again.
        currentSink = new Sink(client);

        // Just log everything, bit u me
        for (int i = 0; i < backlog.Count; i++)
        {
            Msg msg = backlog[i];
            LogCallback(msg.cond, msg.stack, msg.type);
        }

        backlog.Clear();

        Debug.Log("Log sink accepted, captain Needa");
    }

    private void StartSearch()
    {
        if (listener == null)
        {
            // Listens on all IPv4 interfaces on port 11001; the listener is created only once.
            IPEndPoint local = new IPEndPoint(IPAddress.Parse("0.0.0.0"), 11001);
            listener = new TcpListener(local);
            listener.Start();
        }
    }

    private void LogCallback(String cond, String stack, LogType type)
    {
        // While there is no sink, messages are kept together with their stack so they can be
        // replayed in full when a client connects.
        if (currentSink == null)
        {
            backlog.Add(new Msg(cond, stack, type));
            return;
        }

        // Plain logs are sent as they are, warnings get a "warn:" prefix, and every other type
        // (errors, asserts and exceptions) gets "err:" plus the stack on the next line.
        if (type == LogType.Log) currentSink.Send(cond);
        else if (type == LogType.Warning) currentSink.Send("warn:" + cond);
        else currentSink.Send("err:" + cond + "\n" + stack);
    }

    void Awake()
    {
        // The threaded event can fire on any thread, so LogCallback and Sink.Send may run off the
        // main thread.
        Application.logMessageReceivedThreaded += LogCallback;
        StartSearch();
    }

    void OnDestroy()
    {
        if (listener != null)
        {
            Debug.Log("Stop listening");
            listener.Stop();
        }

        if (currentSink != null)
        {
            Application.logMessageReceivedThreaded -= LogCallback;
        }
    }

    void Update()
    {
        if (listener != null && listener.Pending())
        {
            Debug.Log("A NetLogger request!");
            TcpClient client = listener.AcceptTcpClient();

            // A new connection replaces the sink only when there is none or the old client has
            // disconnected.
            if (currentSink == null || !currentSink.Connected)
            {
                GotClient(client);
            }
        }

        if (currentJob != null)
        {
            if (currentJob.Poll())
            {
                Debug.Log("job done");
                currentJob = null;
            }
        }
    }

    public static void Init()
    {
        if (logger == null)
        {
            logger = SystemRoot.FindOrMakeSystemObject<NetLogger>("NetLogger", false);
            DontDestroyOnLoad(logger);
        }
    }
}
