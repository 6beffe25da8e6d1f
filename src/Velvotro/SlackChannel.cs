/*
 * Posts text messages to a chat webhook address given to the constructor, sent as a form field
 * named payload that holds JSON with username and text. Exceptions are turned into text first. Any
 * sending failure is written to the console rather than thrown, so callers never see an error.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Velvotro
{
  public class SlackChannel
  {
    /// <summary>
    /// An assembly's full name starts with its simple name before the first comma, so only that
    /// part is used as the sender.
    /// </summary>
    public static string Sender { get; set; } = System.Reflection.Assembly.GetEntryAssembly().FullName.Split(new char[] { ',' }).FirstOrDefault();

    public string ChannelURL { get; private set; }

    public SlackChannel(string channelURL)
    {
      ChannelURL = channelURL;
    }

    public void WriteToSlack(Exception exception, string message)
    {
      // With no message the exception text is sent alone; otherwise the exception text follows the
      // message on a new line.
      message = message == null
        ? exception.Message
        : message + "\n" + exception.Message;
      WriteToSlack(message);
    }

    public void WriteToSlack(string message)
    {
      try
      {
        string payloadJson = JsonConvert.SerializeObject(new SlackPayload()
        {
          Text = message,
          Username = Sender
        });

        using (var client = new WebClient())
        {
          var data = new System.Collections.Specialized.NameValueCollection();
          data["payload"] = payloadJson;
          client.UploadValues(ChannelURL, "POST", data);
        }
      }
      catch (Exception exception)
      {
        Console.WriteLine(exception.Message);
      }
    }
  }

  public class SlackPayload
  {
    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("text")]
    public string Text { get; set; }
  }
}
