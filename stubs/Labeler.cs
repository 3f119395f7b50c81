// ラベラーの代用品 (スタブ): 実機ではありません。
// 127.0.0.1 で待ち受け、EcpStream の送るコマンド (ESC, テキスト, LF, NUL) を1行ずつ表示し、
// EcpClient が応答を待つ WS / IR / WV にだけ [SOH][STX]テキスト[ETX][EOT][CR][LF] で答えます。
// 実行: dotnet run stubs/Labeler.cs -- [port]   (既定 9100)
using System.Net;
using System.Net.Sockets;
using System.Text;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var sjis = Encoding.GetEncoding("shift_jis");
var utf8 = new UTF8Encoding(false, true);
int port = args.Length > 0 ? int.Parse(args[0]) : 9100;
var answers = new Dictionary<string, string>
{
    ["WS"] = "0010000",          // 状態 00 (オンライン) + '1'
    ["IR"] = "STUB-LBL,SN000001", // 機種,シリアル
    ["WV"] = "STUB 1.00",         // ファーム番号
};

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"ラベラー代用品 (実機ではありません) 127.0.0.1:{port} で待ち受け中");
while (true)
{
    using var client = listener.AcceptTcpClient();
    var ns = client.GetStream();
    Console.WriteLine($"接続 {client.Client.RemoteEndPoint}");
    var frame = new List<byte>();
    int b;
    while ((b = ns.ReadByte()) >= 0)
    {
        frame.Add((byte)b);
        // 1コマンド = ESC テキスト LF NUL
        if (b != 0 || frame.Count < 2 || frame[^2] != 0x0A) { continue; }
        var body = frame.GetRange(1, frame.Count - 3).ToArray();
        frame.Clear();
        string cmd = Decode(body);
        Console.WriteLine(cmd);
        if (answers.TryGetValue(cmd, out var text))
        {
            var reply = new List<byte> { 0x01, 0x02 };
            reply.AddRange(Encoding.ASCII.GetBytes(text));
            reply.AddRange(new byte[] { 0x03, 0x04, 0x0D, 0x0A });
            ns.Write(reply.ToArray());
        }
    }
    Console.WriteLine("切断");
}

// PV/RV は UTF-8、それ以外は UTF-8 として正しければ UTF-8、そうでなければ Shift-JIS
string Decode(byte[] body)
{
    try { return utf8.GetString(body); }
    catch (DecoderFallbackException) { return sjis.GetString(body); }
}
