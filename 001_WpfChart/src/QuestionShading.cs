/*
 * Question shading strength, from none to dark.
 */
namespace WpfChart
{
    public enum QuestionShading { None, Light, Medium, Dark }
}
