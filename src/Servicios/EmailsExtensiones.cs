using Dalrazo.Modelos;
using Dalrazo.Utilidades;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dalrazo.Emails.Servicios
{
    /// <summary>
    /// Extension helpers that build subject and body from template files and hand the result to
    /// Envia. Each template path is first interpolated with the "rutas" values, then the file text
    /// is interpolated with the "plantillas" values.
    /// </summary>
    public static class EmailsExtensiones
    {
        #region *DePlantillasDatosDinamicos

        /// <summary>
        /// Manda un email a una dirección de correo electrónico. Obtiene el texto del Email a partir de ficheros de una determinada ruta, cuyos datos son
        /// reemplazados por los del objeto que se pasa a este método.
        /// </summary>
        /// <param name="p_envioDeEmails">Generador de emails que enviará el mensaje</param>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Dirección de correo a la que se envía el email</param>
        /// <param name="p_rutaAsunto">Ruta al fichero de texto que contiene el asunto del email</param>
        /// <param name="p_rutaMensaje">Ruta al fichero de texto que contiene la definición del cuerpo del email</param>
        /// <param name="p_valoresRutas">Valores de los datos de la ruta de donde proviene el contenido del mensaje</param>
        /// <param name="p_valoresPlantillas">Valores de los datos de la plantilla de donde proviene el contenido del mensaje</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public static void EnviaDePlantillas(this IEnvioDeEmails p_envioDeEmails, Email p_de, Email p_a, string p_rutaAsunto, string p_rutaMensaje, object p_valoresRutas, object p_valoresPlantillas, params IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            // Wraps the single recipient in a one-element array so every overload ends in the
            // array version.
            p_envioDeEmails.EnviaDePlantillas(p_de, new Email[] { p_a }, p_rutaAsunto, p_rutaMensaje, p_valoresRutas, p_valoresPlantillas, p_adjuntos);
        }

        /// <summary>
        /// Manda un email a una colección de direcciones de correo electrónico. Obtiene el texto del Email a partir de ficheros de una determinada ruta, cuyos datos son
        /// reemplazados por los del objeto que se pasa a este método.
        /// </summary>
        /// <param name="p_envioDeEmails">Generador de emails que enviará el mensaje</param>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Direcciones de correo a las que se envía el email</param>
        /// <param name="p_rutaAsunto">Ruta al fichero de texto que contiene el asunto del email</param>
        /// <param name="p_rutaMensaje">Ruta al fichero de texto que contiene la definición del cuerpo del email</param>
        /// <param name="p_valoresRutas">Valores de los datos de la ruta de donde proviene el contenido del mensaje</param>
        /// <param name="p_valoresPlantillas">Valores de los datos de la plantilla de donde proviene el contenido del mensaje</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public static void EnviaDePlantillas(this IEnvioDeEmails p_envioDeEmails, Email p_de, Email[] p_a, string p_rutaAsunto, string p_rutaMensaje, object p_valoresRutas, object p_valoresPlantillas, params IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            // Only public instance properties are read, by reflection. A null p_valoresRutas or
            // p_valoresPlantillas throws NullReferenceException here, so callers with no values
            // should pass an empty anonymous object such as new { }.
            IEnumerable<(string, object)> l_valoresRutas = p_valoresRutas.GetType().GetProperties().Select(p_propiedad => (p_propiedad.Name, p_propiedad.GetValue(p_valoresRutas)));
            // The sequence is lazy, so each property getter runs again every time
            // InterpolacionDeCadenas enumerates it, once per template and once per path.
            IEnumerable<(string, object)> l_valoresPlantillas = p_valoresPlantillas.GetType().GetProperties().Select(p_propiedad => (p_propiedad.Name, p_propiedad.GetValue(p_valoresPlantillas)));

            // Passes the converted pairs to the IEnumerable overload, which is where the files are
            // actually read.
            p_envioDeEmails.EnviaDePlantillas(p_de, p_a, p_rutaAsunto, p_rutaMensaje, l_valoresRutas, l_valoresPlantillas, p_adjuntos);
        }

        /// <summary>
        /// Manda un email a una dirección de correo electrónico. Obtiene el texto del Email a partir de ficheros de una determinada ruta, cuyos datos son
        /// reemplazados por los del objeto que se pasa a este método.
        /// </summary>
        /// <param name="p_envioDeEmails">Generador de emails que enviará el mensaje</param>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Dirección de correo a la que se envía el email</param>
        /// <param name="p_rutaAsunto">Ruta al fichero de texto que contiene el asunto del email</param>
        /// <param name="p_rutaMensaje">Ruta al fichero de texto que contiene la definición del cuerpo del email</param>
        /// <param name="p_valoresRutas">Valores de los datos de la ruta de donde proviene el contenido del mensaje</param>
        /// <param name="p_valoresPlantillas">Valores de los datos de la plantilla del cuerpo del email</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public static void EnviaDePlantillas(this IEnvioDeEmails p_envioDeEmails, Email p_de, Email p_a, string p_rutaAsunto, string p_rutaMensaje, IEnumerable<(string, object)> p_valoresRutas, IEnumerable<(string, object)> p_valoresPlantillas, params IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            p_envioDeEmails.EnviaDePlantillas(p_de, new Email[] { p_a }, p_rutaAsunto, p_rutaMensaje, p_valoresRutas, p_valoresPlantillas, p_adjuntos);
        }

        /// <summary>
        /// Manda un email a una colección de direcciones de correo electrónico. Obtiene el texto del Email a partir de ficheros de una determinada ruta, cuyos datos son
        /// reemplazados por los del objeto que se pasa a este método.
        /// </summary>
        /// <param name="p_envioDeEmails">Generador de emails que enviará el mensaje</param>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Direcciones de correo a las que se envía el email</param>
        /// <param name="p_rutaAsunto">Ruta al fichero de texto que contiene el asunto del email</param>
        /// <param name="p_rutaMensaje">Ruta al fichero de texto que contiene la definición del cuerpo del email</param>
        /// <param name="p_valoresRutas">Valores de los datos de la ruta de donde proviene el contenido del mensaje</param>
        /// <param name="p_valoresPlantillas">Valores de los datos de la plantilla de donde proviene el contenido del mensaje</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public static void EnviaDePlantillas(this IEnvioDeEmails p_envioDeEmails, Email p_de, Email[] p_a, string p_rutaAsunto, string p_rutaMensaje, IEnumerable<(string, object)> p_valoresRutas, IEnumerable<(string, object)> p_valoresPlantillas, params IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            // Subject and body are resolved with the same path values. A path whose file does not
            // exist yields an empty subject or body rather than an error.
            string l_asunto = DamePlantilla(p_rutaAsunto, p_valoresRutas);
            string l_mensaje = DamePlantilla(p_rutaMensaje, p_valoresRutas);

            // The template values are applied only after the files are read, so placeholders
            // inside the file text are filled from p_valoresPlantillas, never from p_valoresRutas.
            l_asunto = InterpolacionDeCadenas.Interpola(l_asunto, p_valoresPlantillas);
            l_mensaje = InterpolacionDeCadenas.Interpola(l_mensaje, p_valoresPlantillas);

            // Both implementations send the body as HTML, so template values are inserted into
            // HTML as they stand.
            p_envioDeEmails.Envia(p_de, p_a, l_asunto, l_mensaje, p_adjuntos);
        }
        #endregion
        

        #region *DePlantillaDatosDinamicos

        /// <summary>
        /// Manda un email a una dirección de correo electrónico. Obtiene el texto del Email a partir de ficheros de una determinada ruta, cuyos datos son
        /// reemplazados por los del objeto que se pasa a este método.
        /// </summary>
        /// <param name="p_envioDeEmails">Generador de emails que enviará el mensaje</param>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Dirección de correo a la que se envía el email</param>
        /// <param name="p_Asunto">Asunto del email</param>
        /// <param name="p_rutaMensaje">Ruta al fichero de texto que contiene la definición del cuerpo del email</param>
        /// <param name="p_valoresRutas">Valores de los datos de la ruta de donde proviene el contenido del mensaje</param>
        /// <param name="p_valoresPlantillas">Valores de los datos de la plantilla de donde proviene el contenido del mensaje</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public static void EnviaDePlantilla(this IEnvioDeEmails p_envioDeEmails, Email p_de, Email p_a, string p_Asunto, string p_rutaMensaje, object p_valoresRutas, object p_valoresPlantillas, params IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            // Same flow as EnviaDePlantillas, except that the subject is passed literally and is
            // neither read from a file nor interpolated.
            p_envioDeEmails.EnviaDePlantilla(p_de, new Email[] { p_a }, p_Asunto, p_rutaMensaje, p_valoresRutas, p_valoresPlantillas, p_adjuntos);
        }

        /// <summary>
        /// Manda un email a una colección de direcciones de correo electrónico. Obtiene el texto del Email a partir de ficheros de una determinada ruta, cuyos datos son
        /// reemplazados por los del objeto que se pasa a este método.
        /// </summary>
        /// <param name="p_envioDeEmails">Generador de emails que enviará el mensaje</param>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Direcciones de correo a las que se envía el email</param>
        /// <param name="p_Asunto">Asunto del email</param>
        /// <param name="p_rutaMensaje">Ruta al fichero de texto que contiene la definición del cuerpo del email</param>
        /// <param name="p_valoresRutas">Valores de los datos de la ruta de donde proviene el contenido del mensaje</param>
        /// <param name="p_valoresPlantillas">Valores de los datos de la plantilla de donde proviene el contenido del mensaje</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public static void EnviaDePlantilla(this IEnvioDeEmails p_envioDeEmails, Email p_de, Email[] p_a, string p_Asunto, string p_rutaMensaje, object p_valoresRutas, object p_valoresPlantillas, params IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            // As in EnviaDePlantillas, a null values object throws here. The path values are still
            // needed because p_rutaMensaje may itself contain placeholders.
            IEnumerable<(string, object)> l_valoresRutas = p_valoresRutas.GetType().GetProperties().Select(p_propiedad => (p_propiedad.Name, p_propiedad.GetValue(p_valoresRutas)));
            IEnumerable<(string, object)> l_valoresPlantillas = p_valoresPlantillas.GetType().GetProperties().Select(p_propiedad => (p_propiedad.Name, p_propiedad.GetValue(p_valoresPlantillas)));

            p_envioDeEmails.EnviaDePlantilla(p_de, p_a, p_Asunto, p_rutaMensaje, l_valoresRutas, l_valoresPlantillas, p_adjuntos);
        }

        /// <summary>
        /// Manda un email a una dirección de correo electrónico. Obtiene el texto del Email a partir de ficheros de una determinada ruta, cuyos datos son
        /// reemplazados por los del objeto que se pasa a este método.
        /// </summary>
        /// <param name="p_envioDeEmails">Generador de emails que enviará el mensaje</param>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Dirección de correo a la que se envía el email</param>
        /// <param name="p_Asunto">Asunto del email</param>
        /// <param name="p_rutaMensaje">Ruta al fichero de texto que contiene la definición del cuerpo del email</param>
        /// <param name="p_valoresRutas">Valores de los datos de la ruta de donde proviene el contenido del mensaje</param>
        /// <param name="p_valoresPlantillas">Valores de los datos de la plantilla del cuerpo del email</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public static void EnviaDePlantilla(this IEnvioDeEmails p_envioDeEmails, Email p_de, Email p_a, string p_Asunto, string p_rutaMensaje, IEnumerable<(string, object)> p_valoresRutas, IEnumerable<(string, object)> p_valoresPlantillas, params IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            p_envioDeEmails.EnviaDePlantilla(p_de, new Email[] { p_a }, p_Asunto, p_rutaMensaje, p_valoresRutas, p_valoresPlantillas, p_adjuntos);
        }

        /// <summary>
        /// Manda un email a una colección de direcciones de correo electrónico. Obtiene el texto del Email a partir de ficheros de una determinada ruta, cuyos datos son
        /// reemplazados por los del objeto que se pasa a este método.
        /// </summary>
        /// <param name="p_envioDeEmails">Generador de emails que enviará el mensaje</param>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Direcciones de correo a las que se envía el email</param>
        /// <param name="p_Asunto">Asunto del email</param>
        /// <param name="p_rutaMensaje">Ruta al fichero de texto que contiene la definición del cuerpo del email</param>
        /// <param name="p_valoresRutas">Valores de los datos de la ruta de donde proviene el contenido del mensaje</param>
        /// <param name="p_valoresPlantillas">Valores de los datos de la plantilla de donde proviene el contenido del mensaje</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public static void EnviaDePlantilla(this IEnvioDeEmails p_envioDeEmails, Email p_de, Email[] p_a, string p_Asunto, string p_rutaMensaje, IEnumerable<(string, object)> p_valoresRutas, IEnumerable<(string, object)> p_valoresPlantillas, params IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            // A missing file gives an empty body, and the mail is still sent.
            string l_cuerpo = DamePlantilla(p_rutaMensaje, p_valoresRutas);

            l_cuerpo = InterpolacionDeCadenas.Interpola(l_cuerpo, p_valoresPlantillas);

            // p_Asunto goes to Envia exactly as received.
            p_envioDeEmails.Envia(p_de, p_a, p_Asunto, l_cuerpo, p_adjuntos);
        }
        #endregion



        /// <summary>
        /// Lee el contenido de un fichero interpolando los valores del objeto pasado
        /// </summary>
        /// <param name="p_ruta">Ruta del fichero del que leer la plantilla</param>
        /// <param name="p_valores">Valores de la plantilla</param>
        /// <returns>El contenido del fichero interpolado con los valores</returns>
        public static string DamePlantilla(string p_ruta, IEnumerable<(string, object)> p_valores)
        {
            // The path is interpolated before the existence check. For example, a path with a
            // language placeholder resolves to a different file for each value supplied.
            string l_ruta = InterpolacionDeCadenas.Interpola(p_ruta, p_valores);
            string l_plantilla = "";

            // A missing file is not an error. The result is an empty string, so mistakes in the
            // path show up only as empty mails.
            if (File.Exists(l_ruta))
            {
                // The file is always decoded as UTF-8, whatever encoding it was saved in.
                l_plantilla = File.ReadAllText(l_ruta, Encoding.UTF8);
            }

            return l_plantilla;
        }
    }
}
