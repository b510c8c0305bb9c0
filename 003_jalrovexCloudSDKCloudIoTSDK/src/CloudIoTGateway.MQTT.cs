using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Protocol;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
	public partial class CloudIoTGateway
	{
		#region MQTT

		/// <summary>
		/// Opens the gateway's connection to the MQTT bridge: attaches the bound devices and subscribes to
		/// the config and commands topics of the gateway and of each device.
		/// </summary>
		private void StartMQTTConnection()
		{
			this.StopMQTTConnection();

			this.mqttClient = new MqttFactory().CreateManagedMqttClient();
			this.mqttClient.ApplicationMessageReceivedAsync += e =>
			{
				this.DispatchMessage(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload);
				return Task.CompletedTask;
			};

			this.mqttClient.StartAsync(new ManagedMqttClientOptionsBuilder()
				.WithAutoReconnectDelay(TimeSpan.FromSeconds(5))
				.WithClientOptions(new MqttClientOptionsBuilder()
					.WithClientId(CloudIoTSDKBase.RegistryPath + "/devices/" + this.ID)
					.WithTcpServer(CloudIoTSDKBase.MQTTBridgeHost, CloudIoTSDKBase.MQTTBridgePort)
					.Build())
				.Build()).GetAwaiter().GetResult();

			foreach (string id in new[] { this.ID }.Concat(this.Devices.Select(x => x.ID)))
			{
				if (id != this.ID)
				{
					this.mqttClient.PublishAsync(new ManagedMqttApplicationMessage()
					{
						ApplicationMessage = new MqttApplicationMessage() { Topic = "/devices/" + id + "/attach", Payload = new byte[0], QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce }
					}).GetAwaiter().GetResult();
				}
				this.mqttClient.SubscribeAsync("/devices/" + id + "/config", MqttQualityOfServiceLevel.AtLeastOnce).GetAwaiter().GetResult();
				this.mqttClient.SubscribeAsync("/devices/" + id + "/commands/#", MqttQualityOfServiceLevel.AtMostOnce).GetAwaiter().GetResult();
			}
		}

		/// <summary>
		/// "/devices/{id}/..." goes to OnMessage of that device (or of the gateway).
		/// </summary>
		private void DispatchMessage(string topic, byte[] payload)
		{
			string[] parts = (topic ?? "").Split('/');
			if (parts.Length < 3 || parts[1] != "devices")
				return;
			CloudIoTDevice device = parts[2] == this.ID ? this : this.Devices.FirstOrDefault(x => x.ID == parts[2]);
			device?.OnMessage?.Invoke(device, topic, payload);
		}

		#endregion
	}
}
