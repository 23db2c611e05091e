// Stands in for the Windows service behind \\.\pipe\TalbeRia.Service, which is another program and
// not in this repository. It serves the same pipe (the first argument may name another), reads each
// request frame with the panel's codec, answers it by the project's own service rules,
// FakeServiceClient.Demo(), and writes the reply frame. On Windows the panel accepts only a
// LocalSystem server, so there the stand-in answers it only when run as LocalSystem.
using System.IO.Pipes;
using TalbeRia.ControlPanel;

var name = args.Length > 0 ? args[0] : PipeContract.Name;
name = name.StartsWith(@"\\.\pipe\", StringComparison.Ordinal) ? name[9..] : name;
var service = FakeServiceClient.Demo();
Console.WriteLine($"Serving pipe {name}; Ctrl+C stops.");
while (true)
{
    var pipe = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    await pipe.WaitForConnectionAsync();
    _ = ServeAsync(pipe);
}

async Task ServeAsync(NamedPipeServerStream pipe)
{
    await using (pipe)
    {
        var header = new byte[4];
        try
        {
            while (true)
            {
                await pipe.ReadExactlyAsync(header);
                var split = ProtocolCodec.SplitFrame(header);
                if (split.Kind == FrameSplitKind.Oversize) return;
                var payload = new byte[split.Length];
                await pipe.ReadExactlyAsync(payload);
                var request = ProtocolCodec.DecodeRequest(payload);
                // A frame the codec refuses gets the error its word names, e.g. unknown_field.
                var reply = request.IsOk
                    ? await AnswerAsync(request.Value.Body)
                    : new ProtocolBody.ErrorBody(Enum.Parse<ErrorCode>(request.Error.Replace("_", ""), true));
                var envelope = new Envelope(ProtocolCodec.Version, request.IsOk ? request.Value.Id : 0, reply);
                await pipe.WriteAsync(ProtocolCodec.EncodeFrame(ProtocolCodec.Encode(envelope)));
            }
        }
        catch (IOException)
        {
            // The panel went away.
        }
    }
}

async Task<ProtocolBody> AnswerAsync(ProtocolBody body) => body switch
{
    // The session the panel runs in; a fixed demo account here.
    ProtocolBody.Hello => new ProtocolBody.Welcome("S-1-5-21-1-2-3-1002", ProtocolCodec.Version, "stand-in"),
    ProtocolBody.GetStatus => new ProtocolBody.StatusBody((await service.GetStatusAsync(default))!),
    // The fake answers an import as an exchange, every other intent as a send.
    ProtocolBody.IntentBody { Intent: not Intent.ImportSettings } intent => await service.SendAsync(intent.Intent, default) switch
    {
        IntentReply.Applied applied => new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, applied.Path),
        IntentReply.NeedsUnlock needs => new ProtocolBody.IntentResult(new IntentOutcome.NeedsUnlock(needs.Purpose)),
        IntentReply.Refused refused => new ProtocolBody.IntentResult(new IntentOutcome.Refused(refused.Reason, refused.SettingId)),
        _ => new ProtocolBody.ErrorBody(ErrorCode.Malformed),
    },
    _ => (await service.ExchangeAsync(body, default))!,
};
