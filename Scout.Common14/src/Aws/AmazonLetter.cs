/*
 * Wraps a received SQS message with its body deserialized from JSON into T. A null message throws,
 * and an unparseable body throws with the parse error kept as the inner exception.
 */
using Amazon.SQS.Model;
using Newtonsoft.Json;
using System;

namespace Scout.Common14.Aws
{
    public class AmazonLetter<T>
    {
        public Guid Id { get; }
        public Message Message { get; set; }
        public string Queue { get; set; }
        public T Data { get; set; }

        public string Receipt { get { return Message?.ReceiptHandle; } }

        public AmazonLetter(Message message)
        {
            if (message == null)
            {
                throw new Exception("Message is null");
            }

            // A fresh local identifier, unrelated to the SQS message id.
            Id = Guid.NewGuid();
            Message = message;
            try
            {
                Data = JsonConvert.DeserializeObject<T>(message.Body);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to parse message as " + typeof(T).Name + ".", ex);
            }
        }
    }
}
