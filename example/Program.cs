// Plays the host's part: reads one command a line from standard input and prints the world after it.
var host = new Example.Host();
for (string line; (line = System.Console.ReadLine()) != null;)
{
    if (line.Trim().Length > 0) System.Console.WriteLine(host.Run(line));
}
