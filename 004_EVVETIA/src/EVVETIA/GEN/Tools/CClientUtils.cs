/*
 * Declares the shared messaging types for client and server connections: delegate signatures for
 * connect, close and read events that carry a ClientInfo together with decoded text, raw bytes
 * with a length, or a uint code with bytes. MessageType chooses how a stream is split into
 * messages, from Unmessaged at 0 through an end marker, a length prefix, and a code plus a length.
 * PQueue defines the priority queue contract, in which the reference number returned by Enqueue is
 * what Update takes to find the item again. ParameterType holds byte tags 0 to 4 for the parameter
 * kind of a method call, and TimeOutInfo groups a duration in milliseconds, a transaction number,
 * an end time and a caller-supplied object. eEncryptMode lists the encryption modes with a display
 * text for each, and ILogger defines the logging calls that the suite's loggers provide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Raised when the connection with a client is closed.
    /// </summary>
    public delegate void ConnectionClosed(ClientInfo ci);
    /// <summary>
    /// Raised when text is read from a client.
    /// </summary>
    public delegate void ConnectionRead(ClientInfo ci, string text);
    /// <summary>
    /// Raised when bytes are read from a client.
    /// </summary>
    public delegate void ConnectionReadBytes(ClientInfo ci, byte[] bytes, int len);
    /// <summary>
    /// Raised when a coded message is read from a client.
    /// </summary>
    public delegate void ConnectionReadMessage(ClientInfo ci, uint code, byte[] bytes, int len);

    /// <summary>
    /// A connected client, as the connection delegates pass it.
    /// </summary>
    public class ClientInfo { }

    /// <summary>
    /// The server that accepts the clients, as ClientConnect passes it.
    /// </summary>
    public class Server { }

}

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// In is 0, so an unset ClientDirection field holds In, and Both is the last member at 4.
    /// </summary>
    public enum ClientDirection { In, Out, Left, Right, Both }

    /// <summary>
    /// Raised when a new client connects to the server.
    /// </summary>
    public delegate bool ClientConnect(Server serv, ClientInfo new_client);

    /// <summary>
    /// The way messages exchanged with a particular client will be split.
    /// Different presentation layers will need different ways to split messages.
    /// Unmessaged implies that the layer lower than this one is message-oriented (i.e. UDP)
    /// That way you can use messaging systems over datagrams.
    /// </summary>
    public enum MessageType { Unmessaged = 0, EndMarker, Length, CodeAndLength }

    /// <summary>
    /// Implement this for your own Priority Queues...
    /// </summary>
    /// <remarks>
    /// If you need serialization support then do something like Cloneable.
    /// The important thing is to Dequeue() all the items.  Don't
    /// just throw them away and create a new empty queue or you will
    /// be leaking memory.
    /// </remarks>
    public interface PQueue : System.ICloneable, System.Collections.IList
    {
        /// <summary>
        /// Add an object to the queue with a priority
        /// </summary>
        /// <param name="obj">The object to add to the queue</param>
        /// <param name="iPriority">The priority with which to add the object</param>
        /// <returns>A reference number which uniquely identifies the object in the queue</returns>
        int Enqueue(object obj, int iPriority);

        /// <summary>
        /// Get the next object from the queue.
        /// </summary>
        /// <returns>The object or null</returns>
        object Dequeue();

        /// <summary>
        /// Peek in the queue.
        /// </summary>
        /// <returns>The object or null</returns>
        object Peek();

        /// <summary>
        /// Change the priority of an object in the queue
        /// </summary>
        /// <param name="i">The reference number of the object to change</param> 
        void Update(int i);
    }


    /// <summary>
    /// Set the Param type to method call
    /// </summary>
    public struct ParameterType
    {
        /// <summary>
        /// The method call is unparameterised
        /// </summary>
        public const byte Unparameterised = 0;
        /// <summary>
        /// The method call has 32 bit integer parameters
        /// </summary>
        public const byte Int = 1;
        /// <summary>
        /// The method call has 32 bit unsigned parameters
        /// </summary>
        public const byte Uint = 2;
        /// <summary>
        /// The method call has string parameters
        /// </summary>
        public const byte String = 3;
        /// <summary>
        /// The method call has byte parameters
        /// </summary>
        public const byte Byte = 4;
    }
}

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// TimeOutInfo.
    /// </summary>
    internal struct TimeOutInfo
    {
        /// <summary>
        /// Duration in milliseconds.
        /// </summary>
        public uint Duration;
        /// <summary>
        /// The transaction number.
        /// </summary>
        public uint RefTransNumber;
        /// <summary>
        /// The end date time in date time format.
        /// </summary>
        public DateTime EndDateTime;

        /// <summary>
        /// User Specific Object with respect to TimeOut
        /// </summary>
        public Object UserObj;
    }
}


namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Encryption states
    /// </summary>
    public enum eEncryptMode
    {
        /// <summary>
        /// None is pinned to 1, so DES is 2 and TRIPLEDES is 3, and the value 0 of an unset
        /// eEncryptMode field matches no member.
        /// </summary>
        [StringValue("None")]
        None = 1,
        [StringValue("DES")]
        DES,
        /// <summary>
        /// The display text "Triple DES" differs from the member name, so code that matches by text
        /// must use the attribute value, since ToString returns TRIPLEDES.
        /// </summary>
        [StringValue("Triple DES")]
        TRIPLEDES,
    }
}

namespace EVVETIA.SYMELOR.Logging
{
    /// <summary>
    /// Info, Warn and Debug each have an overload that takes template values, while Debug and Error
    /// take an optional Exception that defaults to null; Error has no template overload, so an
    /// error message has to be formatted before the call.
    /// </summary>
    public interface ILogger {
        //
        // Summary:
        //     This method writes an Info message to the logging system.
        //
        // Parameters:
        //   message:
        //     The message to be used within the Log entry.
        void Info(string message);
        //
        // Summary:
        //     This method writes an Info message to the logging system.
        //
        // Parameters:
        //   message:
        //     The message to be used within the Log entry.
        //
        //   values:
        //     The values to be used within the message template.
        void Info(string message, params object[] values);
        //
        // Summary:
        //     This method writes a warning message to the logging system.
        //
        // Parameters:
        //   message:
        //     The message to be used within the Log entry.
        void Warn(string message);
        //
        // Summary:
        //     This method writes a warning message to the logging system.
        //
        // Parameters:
        //   message:
        //     The message to be used within the Log entry.
        //
        //   values:
        //     The values to be used within the message template.
        void Warn(string message, params object[] values);
        //
        // Summary:
        //     This method writes an debug message to the logging system.
        //
        // Parameters:
        //   message:
        //     The message to be used within the Log entry.
        //
        //   e:
        //     The exception to be logged.
        void Debug(string message, Exception e = null);
        //
        // Summary:
        //     This method writes an debug message to the logging system.
        //
        // Parameters:
        //   message:
        //     The message to be used within the Log entry.
        //
        //   values:
        //     The values to be used within the message template.
        void Debug(string message, params object[] values);
        //
        // Summary:
        //     This method writes an Error message to the logging system.
        //
        // Parameters:
        //   message:
        //     The message to be used within the Log entry.
        //
        //   e:
        //     The exception to be logged.
        void Error(string message, Exception e = null);
    }
}
