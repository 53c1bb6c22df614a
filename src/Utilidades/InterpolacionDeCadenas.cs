using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalrazo.Utilidades
{
    /// <summary>
    /// Sustitución de marcadores {Nombre} en cadenas de texto
    /// </summary>
    public static class InterpolacionDeCadenas
    {
        private static readonly Regex marcador = new(@"\{(\w+)\}", RegexOptions.Compiled);

        /// <summary>
        /// Reemplaza cada marcador {Nombre} de la cadena por el valor del par con ese nombre
        /// </summary>
        /// <param name="p_cadena">Cadena con los marcadores</param>
        /// <param name="p_valores">Pares de nombre y valor que se interpolan</param>
        /// <returns>La cadena con los marcadores conocidos reemplazados</returns>
        public static string Interpola(string p_cadena, IEnumerable<(string, object)> p_valores)
        {
            // Los pares se recorren una sola vez. Un marcador sin par, y cualquier otra llave
            // (el CSS de una plantilla HTML), se dejan como están.
            Dictionary<string, object> l_valores = new();
            foreach ((string l_nombre, object l_valor) in p_valores)
                l_valores[l_nombre] = l_valor;

            return marcador.Replace(p_cadena, p_coincidencia =>
                l_valores.TryGetValue(p_coincidencia.Groups[1].Value, out object l_valor)
                    ? l_valor?.ToString() ?? ""
                    : p_coincidencia.Value);
        }
    }
}
