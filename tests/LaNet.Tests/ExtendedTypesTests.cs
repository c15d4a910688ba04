using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using LaNet.ExtendedTypes;
using Xunit;

namespace LaNet.Tests
{
    public class ExtendedTypesTests
    {
        public class Voice
        {
            public string VoiceId { get; set; }
            public int Rate { get; set; }
        }

        /// <summary>
        /// Shaped like the settings file: dictionaries between other elements, one of them empty.
        /// </summary>
        public class Holder
        {
            public string Before { get; set; }
            public DictionaryX<string, Voice> Voices { get; set; }
            public DictionaryX<string, Voice> Empty { get; set; }
            public string After { get; set; }
        }

        [Fact]
        public void DictionaryXRoundTripsThroughXmlSerializer()
        {
            Holder h = new Holder
            {
                Before = "b",
                Voices = new DictionaryX<string, Voice>
                {
                    { "en", new Voice { VoiceId = "Joanna", Rate = 1 } },
                    { "ru", new Voice { VoiceId = "Татьяна", Rate = 2 } }
                },
                Empty = new DictionaryX<string, Voice>(),
                After = "a"
            };
            XmlSerializer xs = new XmlSerializer(typeof(Holder));
            StringWriter sw = new StringWriter();
            xs.Serialize(sw, h);

            Holder back = (Holder)xs.Deserialize(new StringReader(sw.ToString()));

            Assert.Equal("b", back.Before);
            Assert.Equal("a", back.After);
            Assert.Equal(new[] { "en", "ru" }, back.Voices.Keys.OrderBy(k => k).ToArray());
            Assert.Equal("Татьяна", back.Voices["ru"].VoiceId);
            Assert.Equal(2, back.Voices["ru"].Rate);
            Assert.Empty(back.Empty);
        }

        [Fact]
        public void BlockingListStaysConsistentUnderConcurrentUse()
        {
            BlockingList<int> list = new BlockingList<int>();
            const int writers = 4, perWriter = 2000;
            bool done = false;

            Task reader = Task.Run(() =>
            {
                // Enumerating and querying while the list changes must not throw.
                while (!Volatile.Read(ref done))
                {
                    int sum = 0;
                    foreach (int v in list) sum += v;
                    list.Where(v => v % 2 == 0).Count();
                }
            });
            Task[] tasks = Enumerable.Range(0, writers).Select(w => Task.Run(() =>
            {
                for (int i = 0; i < perWriter; i++)
                {
                    list.Add(w * perWriter + i);
                    if (i % 2 == 1) Assert.True(list.Remove(w * perWriter + i - 1));
                }
            })).ToArray();
            Task.WaitAll(tasks);
            Volatile.Write(ref done, true);
            reader.Wait();

            Assert.Equal(writers * perWriter / 2, list.Count);
            Assert.Equal(list.Count, list.Distinct().Count());
            Assert.All(list, v => Assert.Equal(1, v % 2));
        }
    }
}
