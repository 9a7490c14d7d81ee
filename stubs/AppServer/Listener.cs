// Stand-in for the application server, which can't be had here: listens on 127.0.0.1, speaks the
// net.tcp message framing and binary session encoding of the client's NetTcpBinding(SecurityMode.None),
// and hands each message to an AppServerService, one per connection (one connection = one session).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KFdArconBD.ServiceReference;

namespace AppServer
{
    public static class Listener
    {
        private const string Ns = "http://kactus";
        private static int sessions;

        /// <summary>
        /// Listens on 127.0.0.1:port (0 takes a free port) and returns the port it got; a session that
        /// sends nothing for idleSeconds is closed.
        /// </summary>
        public static int Start(int port, int idleSeconds)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, idleSeconds)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient client, int idleSeconds)
        {
            int session = Interlocked.Increment(ref sessions);
            AppServerService service = new AppServerService(session);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            client.ReceiveTimeout = idleSeconds * 1000;
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        switch (stream.ReadByte())
                        {
                            case 0x00: Read(stream, 2); break;                  // version
                            // The mode and encoding bytes are skipped without being checked, and
                            // only the binary session encoding built above is understood; a WCF
                            // net.tcp listener instead answers an unsupported mode or encoding
                            // with a framing fault record.
                            case 0x01: case 0x03: Read(stream, 1); break;       // mode, known encoding
                            // The via is read and thrown away, so any path on this port reaches
                            // the same service; a WCF net.tcp listener routes on the via and sends
                            // an EndpointNotFound fault record when nothing listens there.
                            case 0x02: Read(stream, ReadSize(stream)); break;   // via
                            case 0x0C: stream.WriteByte(0x0B); break;           // preamble end: ack
                            case 0x06:                                          // sized envelope
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(session, service, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply.Array, reply.Offset, reply.Count);
                                break;
                            case 0x07: stream.WriteByte(0x07); return;          // end
                            default: return;                                    // closed by the client
                        }
                    }
                }
                catch (IOException)
                {
                    Console.WriteLine(session + " closed: idle or lost");
                }
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        // A size is 7 bits a byte, lowest first, the high bit set on every byte but the last.
        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if (b < 0x80) return size;
            }
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7) stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            if (type.IsByRef) type = type.GetElementType();
            return new DataContractSerializer(type, name, Ns, new[] { typeof(object[]) });
        }

        /// <summary>
        /// Calls the contract method whose Action is the request's, with the body's inputs, and
        /// answers with its reply, or with a fault carrying the text of what it threw.
        /// </summary>
        private static Message Dispatch(int session, AppServerService service, Message request)
        {
            MethodInfo method = typeof(IAppServerService).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            string replyAction = method.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            foreach (ParameterInfo p in parameters)
                if (!p.IsOut) args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
            Console.WriteLine(session + " " + method.Name + " " + string.Join(" ", parameters.Where(p => !p.IsOut).Select(p => Text(args[p.Position]))));

            Message reply;
            try
            {
                if (method.Name != "ProgramLogin") service.CheckLogin();
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, replyAction, new Reply(method, result, args));
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException) ex = ex.InnerException;
                reply = Message.CreateMessage(request.Version, new FaultCode("Receiver", "http://www.w3.org/2003/05/soap-envelope"),
                    ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static string Text(object value)
        {
            return value is object[] array ? "[" + string.Join(", ", array.Select(Text)) + "]" : Convert.ToString(value);
        }

        /// <summary>
        /// The body of a reply: MethodResponse holding MethodResult (when not void), then every out
        /// and ref parameter.
        /// </summary>
        private class Reply : BodyWriter
        {
            private readonly MethodInfo method;
            private readonly object result;
            private readonly object[] args;

            public Reply(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                foreach (ParameterInfo p in method.GetParameters())
                    if (p.ParameterType.IsByRef) Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                writer.WriteEndElement();
            }
        }
    }
}
