namespace PelteMex.LWData
{
  /// <summary>
  /// Receives the messages a <see cref="WeakMessageSource{TMessage}"/> publishes.
  /// </summary>
  public interface IWeakMessageHandler<TMessage>
  {
    void Handle(TMessage message);
  }
}
