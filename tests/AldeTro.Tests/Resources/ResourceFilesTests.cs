using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace AldeTro.Tests.Resources
{
    public class ResourceFilesTests
    {
        static readonly Assembly App = typeof(Resource).Assembly;
        static readonly string[] Embedded = App.GetManifestResourceNames();

        static string[] Constants(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral).Select(f => f.Name).ToArray();
        }

        [Theory]
        [InlineData(typeof(Resource.Layout), "layout")]
        [InlineData(typeof(Resource.Menu), "menu")]
        [InlineData(typeof(Resource.Drawable), "drawable")]
        [InlineData(typeof(Resource.Mipmap), "mipmap")]
        [InlineData(typeof(Resource.Xml), "xml")]
        public void EveryConstantHasItsEmbeddedFile(Type type, string folder)
        {
            var files = Embedded.Where(n => n.StartsWith("Resources/" + folder + "/"))
                .Select(n => Path.GetFileNameWithoutExtension(n)).ToArray();

            Assert.Empty(Constants(type).Except(files));
            Assert.Empty(files.Except(Constants(type)));
        }

        [Fact]
        public void EveryIdInTheLayoutsAndMenusIsAnIdConstant()
        {
            var ids = Embedded.Where(n => n.StartsWith("Resources/layout/") || n.StartsWith("Resources/menu/"))
                .SelectMany(n => Regex.Matches(new StreamReader(App.GetManifestResourceStream(n)).ReadToEnd(), "@\\+id/(\\w+)"))
                .Select(m => m.Groups[1].Value).Distinct().ToArray();

            Assert.Empty(ids.Except(Constants(typeof(Resource.Id))));
            Assert.Empty(Constants(typeof(Resource.Id)).Except(ids));
        }
    }
}
