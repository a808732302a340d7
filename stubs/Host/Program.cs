// Stand-in for the browser plug-in: starts GifCollage's App in the host loop, commands on standard input.
System.Windows.Host.Run(new GifCollage.App(), System.Console.In, System.Console.Out);
