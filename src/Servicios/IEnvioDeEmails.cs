namespace Dalrazo.Emails.Servicios
{
    using Dalrazo.Modelos;
    using System;
    using System.IO;

    /// <summary>
    /// Sending contract. Only the array-recipient overload with attachments must be implemented;
    /// the other overloads are default methods that all forward to it.
    /// </summary>
    public interface IEnvioDeEmails
    {
        /// <summary>
        /// Manda un email a una colección de direcciones de correo electrónico
        /// </summary>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Direccines de correo a las que se envía el email</param>
        /// <param name="p_asunto">Asunto del email</param>
        /// <param name="p_html">Cuerpo del email con el formato html</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        void Envia(Email p_de, Email[] p_a, string p_asunto, string p_html, Adjunto[] p_adjuntos);

        /// <summary>
        /// Manda un email a una dirección de correo electrónico
        /// </summary>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Dirección de correo a la que se envía el email</param>
        /// <param name="p_asunto">Asunto del email</param>
        /// <param name="p_html">Cuerpo del email con formato html</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public void Envia(Email p_de, Email p_a, string p_asunto, string p_html, Adjunto[] p_adjuntos)
        {
            // The single recipient is wrapped in an array, so implementations only ever see the
            // array form.
            Envia(p_de, new[] { p_a }, p_asunto, p_html, p_adjuntos);
        }

        /// <summary>
        /// Manda un email a una colección de direcciones de correo electrónico
        /// </summary>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Direccines de correo a las que se envía el email</param>
        /// <param name="p_asunto">Asunto del email</param>
        /// <param name="p_html">Cuerpo del email con formato html</param>
        void Envia(Email p_de, Email[] p_a, string p_asunto, string p_html)
        {
            // An empty array stands for "no attachments", never null. EnvioDeEmailsMailkit then
            // builds a single-part body.
            Envia(p_de, p_a, p_asunto, p_html, Array.Empty<IEnvioDeEmails.Adjunto>());
        }

        /// <summary>
        /// Manda un email a una dirección de correo electrónico
        /// </summary>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Dirección de correo a la que se envía el email</param>
        /// <param name="p_asunto">Asunto del email</param>
        /// <param name="p_html">Cuerpo del email con formato html</param>
        void Envia(Email p_de, Email p_a, string p_asunto, string p_html)
        {
            Envia(p_de, p_a, p_asunto, p_html, Array.Empty<IEnvioDeEmails.Adjunto>());
        }

        /// <summary>
        /// Representa un fichero que se adjuntará a los mensajes
        /// </summary>
        public class Adjunto
        {
            /// <summary>
            /// Nombre del fichero adjunto
            /// </summary>
            public string Nombre { get; private set; }

            /// <summary>
            /// Flujo de datos con el contenido del fichero adjunto
            /// </summary>
            public Stream Contenido { get; private set; }

            /// <summary>
            /// Tipo mime asociado al fichero
            /// </summary>
            public string TipoMime { get; private set; }

            /// <summary>
            /// Crea una instancia de <see cref="Adjunto"/>
            /// </summary>
            /// <param name="p_nombre">Nombre del fichero adjunto</param>
            /// <param name="p_contenido">Flujo de datos con el contenido del fichero adjuno</param>
            /// <param name="p_tipoMime">Tipo mime del fichero</param>
            public Adjunto(string p_nombre, Stream p_contenido, string p_tipoMime)
            {
                // Nothing is validated or copied. The caller owns the stream and must keep it
                // readable until the mail has been sent.
                this.Nombre = p_nombre;
                this.Contenido = p_contenido;
                this.TipoMime = p_tipoMime;
            }
        }

    }
}
