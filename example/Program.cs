// L'hôte d'exemple : un monde, le mod chargé, puis une commande par ligne lue sur l'entrée.
using System;

namespace Exemple
{
    public static class Program
    {
        public static void Main()
        {
            Hote hote = new Hote(AppContext.BaseDirectory);
            string ligne;
            while ((ligne = System.Console.ReadLine()) != null) hote.Executer(ligne);
        }
    }
}
