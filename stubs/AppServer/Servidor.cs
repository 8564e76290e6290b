// Stand-in for the application server: takes the net.tcp connections itself (.NET Message Framing,
// binary encoding with session dictionary, no security), one session a connection, and hands each
// request to the Sesion of its connection.
using KNmRceseBD.ServiceReference;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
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

namespace AppServer
{
    public class Servidor
    {
        private static readonly string Ns = typeof(IKactusService).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private static readonly Dictionary<string, MethodInfo> operaciones = typeof(IKactusService).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);
        private readonly TcpListener listener;
        private readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        private readonly List<TcpClient> clientes = new List<TcpClient>();

        /// <summary>
        /// Opens the in-memory database and starts listening on the loopback address.
        /// </summary>
        public Servidor(int puerto)
        {
            db.Open();
            new SqliteCommand("create table salidas(usuario, empresa, programa)", db).ExecuteNonQuery();
            listener = new TcpListener(IPAddress.Loopback, puerto);
            listener.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and closes the open sessions.
        /// </summary>
        public void Detener()
        {
            listener.Stop();
            lock (clientes) { clientes.ForEach(c => c.Close()); }
        }

        /// <summary>
        /// Connections still open.
        /// </summary>
        public int Conexiones { get { lock (clientes) { return clientes.Count; } } }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    lock (clientes) { clientes.Add(cliente); }
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        /// <summary>
        /// Reads the framing records of one connection: the preamble, then one sized envelope a
        /// request, each answered the same way, until the end record.
        /// </summary>
        private void Atender(TcpClient cliente)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            Sesion sesion = new Sesion(db);
            try
            {
                using (cliente)
                {
                    Stream s = cliente.GetStream();
                    while (true)
                    {
                        switch (s.ReadByte())
                        {
                            // The version, mode, via and encoding records are read and dropped
                            // unchecked, so any service name in the address is accepted; a WCF
                            // net.tcp listener checks the via against its endpoints and answers an
                            // unknown one with a fault record.
                            case 0x00: Leer(s, 2); break;
                            case 0x01: case 0x03: Leer(s, 1); break;
                            case 0x02: Leer(s, LeerTamano(s)); break;
                            case 0x0C: s.WriteByte(0x0B); break;
                            case 0x06:
                                Message pedido = encoder.ReadMessage(new ArraySegment<byte>(Leer(s, LeerTamano(s))), buffers);
                                ArraySegment<byte> respuesta = encoder.WriteMessage(Responder(sesion, pedido), int.MaxValue, buffers);
                                s.WriteByte(0x06);
                                for (uint n = (uint)respuesta.Count; ; n >>= 7)
                                {
                                    if (n < 0x80) { s.WriteByte((byte)n); break; }
                                    s.WriteByte((byte)(n | 0x80));
                                }
                                s.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                                break;
                            case 0x07: s.WriteByte(0x07); return;
                            default: return;
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally { lock (clientes) { clientes.Remove(cliente); } }
        }

        private static byte[] Leer(Stream s, int tamano)
        {
            byte[] datos = new byte[tamano];
            s.ReadExactly(datos);
            return datos;
        }

        private static int LeerTamano(Stream s)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = Leer(s, 1)[0];
                tamano |= (b & 0x7F) << corrimiento;
                if (b < 0x80) { return tamano; }
            }
        }

        /// <summary>
        /// Calls the operation whose Action the request names with the parameters of its body, and
        /// builds the reply: the result, then each ref and out parameter; any failure as a fault.
        /// </summary>
        private Message Responder(Sesion sesion, Message pedido)
        {
            Message respuesta;
            try
            {
                MethodInfo op = operaciones[pedido.Headers.Action];
                ParameterInfo[] parametros = op.GetParameters();
                object[] args = new object[parametros.Length];
                XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
                lector.ReadStartElement(op.Name, Ns);
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (!parametros[i].IsOut) { args[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(lector); }
                }
                if (op.Name != "ProgramLogin" && sesion.Usuario == null) { throw new InvalidOperationException("La sesión no tiene login"); }
                object resultado;
                lock (db) { resultado = op.Invoke(sesion, args); }
                respuesta = Message.CreateMessage(pedido.Version, pedido.Headers.Action + "Response", new Cuerpo(w =>
                {
                    w.WriteStartElement(op.Name + "Response", Ns);
                    if (op.ReturnType != typeof(void)) { Serializador(op.ReturnType, op.Name + "Result").WriteObject(w, resultado); }
                    for (int i = 0; i < parametros.Length; i++)
                    {
                        if (parametros[i].ParameterType.IsByRef) { Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(w, args[i]); }
                    }
                    w.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                string texto = (ex is TargetInvocationException) ? ex.InnerException.Message : ex.Message;
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), texto, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;
            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true) { this.escribir = escribir; }
            protected override void OnWriteBodyContents(XmlDictionaryWriter writer) { escribir(writer); }
        }
    }
}
