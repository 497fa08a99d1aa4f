/*
 * The four kinds a slide can be.
 */
namespace LanvoLin;
internal enum SlideKind { Text, Image, Video, Website }
