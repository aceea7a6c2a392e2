// Stand-in for the application server behind IKNmFncioWCF, which is another program and can't be
// had here. It speaks the net.tcp framing that the library's NetTcpBinding (SecurityMode.None)
// sends, dispatches each request to Sesion by its Action, and answers with the reply or a fault.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmFncioBD.ServiceReference;

namespace AppServer
{
    public static class ServidorAplicacion
    {
        static readonly string ns = typeof(IKNmFncioWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        static readonly Type[] tipos = new[] { typeof(object[]) };
        static readonly Dictionary<string, MethodInfo> operaciones = new Dictionary<string, MethodInfo>();
        // The sessions share one database connection: one request runs at a time.
        static readonly object turno = new object();

        static ServidorAplicacion()
        {
            foreach (MethodInfo metodo in typeof(IKNmFncioWCF).GetMethods())
                operaciones[metodo.GetCustomAttribute<OperationContractAttribute>().Action] = metodo;
        }

        public static void Main(string[] args)
        {
            int segundos = args.Length > 3 ? int.Parse(args[3]) : 0;
            int puerto = Iniciar(int.Parse(args[0]), args[1], args[2], segundos);
            Console.WriteLine("Servidor de aplicaciones escuchando en 127.0.0.1:" + puerto);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one) and serves each connection, one session,
        /// on its own thread. Returns the port. A session idle for segundosInactividad (when > 0)
        /// is closed.
        /// </summary>
        public static int Iniciar(int puerto, string usuario, string clave, int segundosInactividad)
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    new Thread(() => Atender(cliente, new Sesion(usuario, clave), segundosInactividad)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)escucha.LocalEndpoint).Port;
        }

        static void Atender(TcpClient cliente, Sesion sesion, int segundosInactividad)
        {
            BinaryMessageEncodingBindingElement elemento = new BinaryMessageEncodingBindingElement();
            elemento.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            MessageEncoder codificador = elemento.CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (cliente)
            using (NetworkStream flujo = cliente.GetStream())
            {
                if (segundosInactividad > 0)
                    flujo.ReadTimeout = segundosInactividad * 1000;
                try
                {
                    while (true)
                    {
                        switch (flujo.ReadByte())
                        {
                            case 0x00: flujo.ReadExactly(new byte[2]); break;
                            case 0x01:
                            case 0x03: flujo.ReadByte(); break;
                            case 0x02: flujo.ReadExactly(new byte[LeerLongitud(flujo)]); break;
                            case 0x0C: flujo.WriteByte(0x0B); break;
                            case 0x06:
                                int largo = LeerLongitud(flujo);
                                byte[] entrada = buffers.TakeBuffer(largo);
                                flujo.ReadExactly(entrada, 0, largo);
                                Message pedido = codificador.ReadMessage(new ArraySegment<byte>(entrada, 0, largo), buffers);
                                ArraySegment<byte> salida = codificador.WriteMessage(Despachar(sesion, pedido), int.MaxValue, buffers);
                                flujo.WriteByte(0x06);
                                for (uint n = (uint)salida.Count; ; n >>= 7)
                                {
                                    flujo.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                                    if (n < 0x80) break;
                                }
                                flujo.Write(salida.Array, salida.Offset, salida.Count);
                                buffers.ReturnBuffer(salida.Array);
                                break;
                            case 0x07: flujo.WriteByte(0x07); return;
                            default: return;
                        }
                    }
                }
                catch (IOException)
                {
                    // Idle limit reached or connection dropped: the session ends.
                }
            }
        }

        static int LeerLongitud(Stream flujo)
        {
            int valor = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = flujo.ReadByte();
                if (b < 0) throw new IOException("Fin de la conexión");
                valor |= (b & 0x7F) << corrimiento;
                if (b < 0x80) return valor;
            }
        }

        static Message Despachar(Sesion sesion, Message pedido)
        {
            Message respuesta;
            try
            {
                MethodInfo metodo = operaciones[pedido.Headers.Action];
                if (metodo.Name != "ProgramLogin" && !sesion.Iniciada)
                    throw new InvalidOperationException("Sesión no iniciada");
                ParameterInfo[] parametros = metodo.GetParameters();
                object[] valores = new object[parametros.Length];
                using (XmlDictionaryReader lector = pedido.GetReaderAtBodyContents())
                {
                    lector.ReadStartElement(metodo.Name, ns);
                    for (int i = 0; i < parametros.Length; i++)
                        if (!parametros[i].IsOut)
                            valores[i] = new DataContractSerializer(Tipo(parametros[i]), parametros[i].Name, ns, tipos).ReadObject(lector);
                }
                object resultado;
                lock (turno)
                    resultado = metodo.Invoke(sesion, valores);
                respuesta = Message.CreateMessage(pedido.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new Cuerpo(metodo, resultado, valores));
            }
            catch (Exception error)
            {
                string texto = (error is TargetInvocationException ? error.InnerException : error).Message;
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), texto, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        static Type Tipo(ParameterInfo parametro)
        {
            return parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
        }

        /// <summary>
        /// The reply's body: {Method}Response holding {Method}Result, then each out and ref parameter.
        /// </summary>
        class Cuerpo : BodyWriter
        {
            readonly MethodInfo metodo;
            readonly object resultado;
            readonly object[] valores;

            public Cuerpo(MethodInfo metodo, object resultado, object[] valores) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.valores = valores;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", ns);
                if (metodo.ReturnType != typeof(void))
                    new DataContractSerializer(metodo.ReturnType, metodo.Name + "Result", ns, tipos).WriteObject(escritor, resultado);
                ParameterInfo[] parametros = metodo.GetParameters();
                for (int i = 0; i < parametros.Length; i++)
                    if (parametros[i].ParameterType.IsByRef)
                        new DataContractSerializer(Tipo(parametros[i]), parametros[i].Name, ns, tipos).WriteObject(escritor, valores[i]);
                escritor.WriteEndElement();
            }
        }
    }
}
