// Stand-in for frpc, the client program of the frp tunnel, which no package registry serves. `frpc -c <ini>`
// reads the ini that FRPProcessRunner writes, says what it would open, connects to server_addr:server_port and
// says whether that worked (a failure on standard error), then runs until it is killed. It tunnels nothing: put
// the real frpc.exe in win32/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

var iniPath = args.Length == 2 && args[0] == "-c" ? args[1] : null;
if (iniPath == null || !File.Exists(iniPath))
{
    Console.WriteLine("usage: frpc -c <ini file>");
    return 1;
}

var ini = new Dictionary<string, string>();
string section = string.Empty;
foreach (var raw in File.ReadAllLines(iniPath))
{
    var line = raw.Trim();
    if (line.StartsWith('[') && line.EndsWith(']')) section = line.Trim('[', ']');
    else if (line.Contains('=')) ini[section + "." + line.Split('=', 2)[0].Trim()] = line.Split('=', 2)[1].Trim();
}
string Value(string key) => ini.TryGetValue(key, out var value) ? value : string.Empty;

Console.WriteLine($"frpc (stand-in): config {iniPath}");
Console.WriteLine($"[common] server_addr = {Value("common.server_addr")}, server_port = {Value("common.server_port")}");
Console.WriteLine($"[http] local_ip = {Value("http.local_ip")}, local_port = {Value("http.local_port")}, remote_port = {Value("http.remote_port")}");
try
{
    using var client = new TcpClient();
    client.Connect(Value("common.server_addr"), int.Parse(Value("common.server_port")));
    Console.WriteLine($"login to server {Value("common.server_addr")}:{Value("common.server_port")} success (the stand-in tunnels nothing)");
}
catch (Exception e)
{
    Console.Error.WriteLine($"login to server {Value("common.server_addr")}:{Value("common.server_port")} failed: {e.Message}");
}
// Real frpc exits after a failed first login by default; this stub sleeps until killed either way.
Thread.Sleep(Timeout.Infinite);
return 0;
