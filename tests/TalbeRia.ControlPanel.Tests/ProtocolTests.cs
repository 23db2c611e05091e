/*
 * Checks ProtocolCodec round trips and refusals. Messages are encoded, framed, split back out the
 * way the pipe reads a stream, decoded, and compared with the original. Malformed, unknown,
 * wrong-version and oversize input must fail with the codec's named error constant. ThroughFrame
 * is the shared path for the round trips. It also checks that a frame one byte short is reported
 * as needing more, with the right payload length.
 */
using System.Text;

namespace TalbeRia.ControlPanel.Tests;

public class ProtocolTests
{
    /// <summary>Frames a message and reads it back the way the pipe reads a stream.</summary>
    static ReadOnlySpan<byte> ThroughFrame(Envelope message)
    {
        var frame = ProtocolCodec.EncodeFrame(ProtocolCodec.Encode(message));
        // A frame is a 4-byte header followed by the payload. One byte short, SplitFrame asks for
        // more and already reports the payload length, frame.Length - 4. When whole, it is Ready,
        // and the payload is read from offset 4.
        Assert.Equal(new FrameSplit(FrameSplitKind.NeedMore, frame.Length - 4), ProtocolCodec.SplitFrame(frame.AsSpan(0, frame.Length - 1)));
        var split = ProtocolCodec.SplitFrame(frame);
        Assert.Equal(FrameSplitKind.Ready, split.Kind);
        return frame.AsSpan(4, split.Length);
    }

    [Fact]
    public void A_request_and_its_reply_survive_encoding_and_framing()
    {
        // Equality after decoding compares version, id and body together. So the reply's refusal
        // reason and the request's toggle must both come back intact.
        var request = new Envelope(ProtocolCodec.Version, 41, new ProtocolBody.IntentBody(new Intent.SetToggle(ShieldId.EarlyIntent, false)));
        var reply = new Envelope(ProtocolCodec.Version, 41, new ProtocolBody.IntentResult(new IntentOutcome.Refused(Reason.PasswordRejected)));

        var asked = ProtocolCodec.DecodeRequest(ThroughFrame(request));
        var answered = ProtocolCodec.DecodeResponse(ThroughFrame(reply));

        Assert.True(asked.IsOk, asked.Error);
        Assert.Equal(request, asked.Value);
        Assert.True(answered.IsOk, answered.Error);
        Assert.Equal(reply, answered.Value);
    }

    [Fact]
    public void A_status_reply_keeps_what_the_panel_shows()
    {
        // The session, wait and partner fields get values that differ from the demo status, so the
        // round trip proves they are carried.
        var status = FakeServiceClient.Demo().Status with
        {
            Session = new SessionInfo(SessionScope.General, 600_000),
            UnlockWait = new UnlockWait(60_000, WaitPhase.Waiting),
            PartnerSaved = true, PartnerName = "Sam", PartnerMasked = "s***@example.com",
        };

        var decoded = ProtocolCodec.DecodeResponse(ThroughFrame(new Envelope(ProtocolCodec.Version, 1, new ProtocolBody.StatusBody(status))));

        Assert.True(decoded.IsOk, decoded.Error);
        var back = Assert.IsType<ProtocolBody.StatusBody>(decoded.Value.Body).Status;
        Assert.Equal((status.Tier, status.DelayMs, status.Monitoring, status.Shields, status.Channel),
            (back.Tier, back.DelayMs, back.Monitoring, back.Shields, back.Channel));
        Assert.Equal((status.Session, status.UnlockWait, status.PartnerName, status.PartnerMasked),
            (back.Session, back.UnlockWait, back.PartnerName, back.PartnerMasked));
        // Equivalent with strict compares schedules and youth member by member, so a member added
        // or lost on either side also fails.
        Assert.Equivalent(status.Schedules, back.Schedules, strict: true);
        Assert.Equivalent(status.Youth, back.Youth, strict: true);
        Assert.Equal(status.Settings, back.Settings);
    }

    [Theory]
    [InlineData("""{"v":2,"id":1,"body":{"type":"get_status"}""", ProtocolCodec.Malformed)]
    [InlineData("""{"v":2,"id":1,"body":{"type":"get_status"},"extra":1}""", ProtocolCodec.UnknownField)]
    [InlineData("""{"v":2,"id":1,"body":{"type":"get_status","extra":1}}""", ProtocolCodec.UnknownField)]
    [InlineData("""{"v":2,"id":1,"body":{"type":"launch"}}""", ProtocolCodec.UnknownKind)]
    [InlineData("""{"v":2,"id":1,"body":{"type":"error","code":"malformed"}}""", ProtocolCodec.UnknownKind)]
    [InlineData("""{"v":1,"id":1,"body":{"type":"get_status"}}""", ProtocolCodec.WrongVersion)]
    public void A_request_the_codec_refuses_is_named_by_its_error(string json, string error)
    {
        var decoded = ProtocolCodec.DecodeRequest(Encoding.UTF8.GetBytes(json));

        Assert.False(decoded.IsOk);
        Assert.Equal(error, decoded.Error);
    }

    [Fact]
    public void An_oversize_message_is_refused_before_it_is_read()
    {
        // One byte past MaxFrameBytes is refused as Oversize by decoding, and encoding a frame
        // that size throws. The header alone is enough for SplitFrame to refuse before any payload
        // arrives.
        var big = new byte[ProtocolCodec.MaxFrameBytes + 1];
        var header = new byte[] { 0x01, 0x00, 0x01, 0x00 };

        Assert.Equal(ProtocolCodec.Oversize, ProtocolCodec.DecodeRequest(big).Error);
        Assert.Equal(FrameSplitKind.Oversize, ProtocolCodec.SplitFrame(header).Kind);
        Assert.Throws<InvalidOperationException>(() => ProtocolCodec.EncodeFrame(big));
    }
}
