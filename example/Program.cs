// The library's start: a port on the board, a Receiver that captures I/Q data, and a Source.
// The board is the in-memory stand-in from stubs/; this program plays its part by queueing the words it captured.
using System;
using Agilent.CommonBaseband.HWControl;

class Program
{
    static void Main()
    {
        Board board = Board.Get("example");
        using (PortLocal port = new PortLocal())
        {
            port.Connect("example");

            Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Bbiq);
            ReceiverChannel channel = receiver.Channels[0];
            channel.CenterFrequency = 10e6;
            channel.SampleRate = 25e6;
            channel.OutputDataType = ReceiverChannel.DataTypes.Complex;
            string message;
            if (!receiver.Validate(out message))
                Console.WriteLine("Validate: " + message);
            receiver.Apply();
            receiver.Start();
            receiver.StartDataOutput(0, 0, 8);

            // The board captures four I/Q samples, a word for each of I and Q.
            board.QueueFifo((int)Port.Target.DataIq0, 0x40000000, 0, 0, 0x40000000, unchecked((int)0xC0000000), 0, 0x20000000, 0x20000000);

            double[] data = new double[8];
            bool overload;
            receiver.GetData(0, data, out overload, 1.0, 1000, null);
            for (int i = 0; i < data.Length; i += 2)
                Console.WriteLine("I = {0,9:F6}  Q = {1,9:F6}", data[i], data[i + 1]);

            Source source = new Source(port, HardwareType.Bbiq);
            source.Apply();
            Console.WriteLine("Source applied.");
        }
    }
}
