/*
 * Feeds each line of standard input to one Session until input ends, under invariant culture.
 */
using System;
using System.Globalization;
using Example;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Session session = new Session(Console.Out);
string line;
while ((line = Console.ReadLine()) != null)
{
    session.Execute(line);
}
