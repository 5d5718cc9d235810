using System.Collections.Generic;

/// <summary>
/// What DeviceSession2 tells its listener: the reader's replies and requests and the engine's errors,
/// each overload under one of ten hashed names. EventSinkRelay passes them to DeviceController.
/// </summary>
internal interface EventSink
{
    void __n5349bc14ba191f29c679a80e(OperationKind kind);

    void __n5349bc14ba191f29c679a80e(ReadRequest request, Dictionary<string, string> data);

    void __n5349bc14ba191f29c679a80e(bool flag);

    void __n5349bc14ba191f29c679a80e(bool flag, Dictionary<string, string> data);

    void __n5349bc14ba191f29c679a80e(KeyType2 type, string text);

    void __n5349bc14ba191f29c679a80e(Dictionary<string, string> data);

    void __n5349bc14ba191f29c679a80e(List<CardData> records);

    void __n5349bc14ba191f29c679a80e(CardData record);

    void __n5349bc14ba191f29c679a80e(string text);

    void __n5349bc14ba191f29c679a80e(SessionRequest request);

    void __n5349bc14ba191f29c679a80e(bool flag, string first, string second, int number);

    void __n5349bc14ba191f29c679a80e(bool flag, string text, int number);

    void __n5349bc14ba191f29c679a80e(bool flag, string text);

    void __n5349bc14ba191f29c679a80e(Dictionary<int, string> data);

    void __n5349bc14ba191f29c679a80e(WriteRequest request, string text, int number);

    void __n5349bc14ba191f29c679a80e(WriteRequest request, string text);

    void __n5349bc14ba191f29c679a80e(ResultCode code);

    void __n5349bc14ba191f29c679a80e(ResultCode code, string text);

    void __n5349bc14ba191f29c679a80e(Dictionary<string, ResultCode> codes);

    void __n5349bc14ba191f29c679a80e(Dictionary<string, object> data);

    void __n5349bc14ba191f29c679a80e(List<string> items);

    void __n5349bc14ba191f29c679a80e();

    void __n5349bc14ba191f29c679a80e(ControlCommand command);

    void __n5349bc14ba191f29c679a80e(AuthMode mode);

    void __n5349bc14ba191f29c679a80e(ErrorCode2 error, string text);

    void __n0d68158c2a075bc358cb5f4a(bool flag, Dictionary<string, string> data);

    void __n0d68158c2a075bc358cb5f4a(bool flag);

    void __n0d68158c2a075bc358cb5f4a(Dictionary<string, string> data);

    void __n0d68158c2a075bc358cb5f4a(string text);

    void __n0d68158c2a075bc358cb5f4a(bool flag, string text);

    void __n0d68158c2a075bc358cb5f4a(bool flag, string text, int number);

    void __n0d68158c2a075bc358cb5f4a();

    void __n082a001ffd6ecaf18f5fe847(string text);

    void __n082a001ffd6ecaf18f5fe847(bool flag);

    void __n082a001ffd6ecaf18f5fe847(bool flag, string text);

    void __n082a001ffd6ecaf18f5fe847(Dictionary<string, string> data);

    void __ndf5abded11444638c4155ba3(string text);

    void __ndf5abded11444638c4155ba3(bool flag);

    void __ndf5abded11444638c4155ba3();

    void __n239ba9a5cecd46276110264a(string text);

    void __n239ba9a5cecd46276110264a(bool flag);

    void __n239ba9a5cecd46276110264a();

    void __na04f00975d21ec4027013cff(string text);

    void __na04f00975d21ec4027013cff();

    void __n97c39ebd052a5c8abf1c6b9f(string text);

    void __n97c39ebd052a5c8abf1c6b9f();

    void __n918f815e907275d40c259577(string text);

    void __n7fc2f7653f417e11b478ded3(string text);

    void __n61a128f9aef6cabcb75b58a0(string text);
}
