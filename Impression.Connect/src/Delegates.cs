namespace Impression.Connect
{
    /// <summary>
    /// Defines a delegate to receive notificaitons about lesson events.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">Event information.</param>
    public delegate void LessonEventHandler(object sender, LessonEventArgs e);

    /// <summary>
    /// Defines a delegate to receive notificaitons about storyboard events.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">Event information.</param>
    public delegate void StoryboardEventHandler(object sender, StoryboardEventArgs e);

    /// <summary>
    /// Defines a delegate to receive notifications about lesson property focus events the lesson has broadcast.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">Event information.</param>
    public delegate void PropertyFocusEventHandler(object sender, PropertyFocusEventArgs e);
}
