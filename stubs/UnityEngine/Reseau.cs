// Doublure du moteur Unity : le chargement d'un son par une adresse de fichier. La lecture
// se fait et finit tout de suite ; un fichier illisible ou qui ne commence pas par « OggS »
// donne une erreur.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal string adresse;
        internal AudioClip son;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                byte[] octets = File.ReadAllBytes(new Uri(adresse).LocalPath);
                if (octets.Length >= 4 && octets[0] == 'O' && octets[1] == 'g' && octets[2] == 'g' && octets[3] == 'S')
                {
                    son = new AudioClip { name = Path.GetFileNameWithoutExtension(adresse) };
                    result = Result.Success;
                }
                else
                {
                    result = Result.DataProcessingError;
                    error = "ce n'est pas un fichier Ogg";
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation { }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { adresse = uri };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest requete) => requete.son;
    }
}
