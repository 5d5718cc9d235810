using System.Collections.Generic;

/// <summary>
/// What the wisepad engine (PaymentTerminal) tells its listener: link events, replies and the
/// reader's requests, each on its own thread. ControllerForwarder implements it for the facade.
/// </summary>
internal interface IBluetoothEvents
{
    void __n916181db89e131eb3f7b86ae();

    void __n10f1cd21146c19a00a396456();

    void __n771b1f8e10e926fe48ddbf9d();

    void __n1b60ca3e97a4fd9462187048();

    void __n916181db89e131eb3f7b86ae(wisepad_pcwd_ver1.CheckCardMode mode);

    void __nf35803fcc012470596320b74();

    void __n916181db89e131eb3f7b86ae(CardReadInfo info, Dictionary<string, string> data);

    void __n916181db89e131eb3f7b86ae(bool value);

    void __n916181db89e131eb3f7b86ae(bool value, Dictionary<string, string> data);

    void __n916181db89e131eb3f7b86ae(ErrorInfo error, string text);

    void __n916181db89e131eb3f7b86ae(Dictionary<string, string> data);

    void __n916181db89e131eb3f7b86ae(TrackRecord record, Dictionary<string, string> data);

    void __n916181db89e131eb3f7b86ae(string text);

    void __n10f1cd21146c19a00a396456(string text);

    void __n771b1f8e10e926fe48ddbf9d(string text);

    void __n10f1cd21146c19a00a396456(bool value);

    void __n916181db89e131eb3f7b86ae(ChipInfo info, Dictionary<string, string> data);

    void __n916181db89e131eb3f7b86ae(EmvRecord record);

    void __n10f1cd21146c19a00a396456(Dictionary<string, string> data);

    void __n916181db89e131eb3f7b86ae(TransactionRequest request);

    void __n916181db89e131eb3f7b86ae(TransactionRequest request, string text);

    void __n771b1f8e10e926fe48ddbf9d(bool value);

    void __n1b60ca3e97a4fd9462187048(bool value);

    void __n916181db89e131eb3f7b86ae(PinRecord record, string text);

    void __n916181db89e131eb3f7b86ae(bool value, string text);

    void __n10f1cd21146c19a00a396456(bool value, Dictionary<string, string> data);

    void __n916181db89e131eb3f7b86ae(bool value, string first, string second, int length);

    void __n9ddeac432c19922dbd6dee91(bool value);

    void __n916181db89e131eb3f7b86ae(bool value, Dictionary<string, object> data);

    void __n916181db89e131eb3f7b86ae(List<string> items);

    void __n05533febc89c56c7fd483096();

    void __n916181db89e131eb3f7b86ae(CardSummary summary);

    void __n9ddeac432c19922dbd6dee91(string text);

    void __n9ddeac432c19922dbd6dee91();

    void __n916181db89e131eb3f7b86ae(PayloadInfo payload);

    void __nc3b0a0c1bd7f7ea0d36eda51();

    void __nc3b0a0c1bd7f7ea0d36eda51(string text);

    void __n7469bef50cf1c0fd62e5a8a5(string text);

    void __n7469bef50cf1c0fd62e5a8a5();

    void __nf35803fcc012470596320b74(string text);

    void __n916181db89e131eb3f7b86ae(int count, bool value);

    void __nf899d7f9c4ee0b840baa9f73();

    void __n916181db89e131eb3f7b86ae(ReaderState state);

    void __n916181db89e131eb3f7b86ae(DeviceError error, string text);

    void __n10f1cd21146c19a00a396456(bool value, string text);

    void __n916181db89e131eb3f7b86ae(List<CapkRecord> records);

    void __n916181db89e131eb3f7b86ae(CapkRecord record);

    void __n1b60ca3e97a4fd9462187048(string text);

    void __n05533febc89c56c7fd483096(bool value);

    void __n771b1f8e10e926fe48ddbf9d(Dictionary<string, string> data);

    void __n05533febc89c56c7fd483096(string text);

    void __nf09860814fb01e2008c377c5();

    void __n916181db89e131eb3f7b86ae(AuthRecord record, string text);
}
