/*
 * Receives a label and a level to show as crawler feedback.
 */
namespace PelteMex.Interfaces;

public interface ICrawlerFeedback
{
    void SetCrawlerFeedback(string label, int level);
}
