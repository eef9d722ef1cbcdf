// Undo/redo for the level editor: a history of board snapshots and the one the board shows now.
namespace QuameVio.BubbleShooter.LevelEditor
{
    using System.Collections.Generic;

    public class BoardTimeLord
    {
        private readonly IBoard m_board;
        private readonly IBubbleDatabase m_bubbleDatabase;
        private readonly List<BoardMemento> m_history = new List<BoardMemento>();
        private int m_current = -1;

        public BoardTimeLord(IBoard board, IBubbleDatabase bubbleDatabase)
        {
            m_board = board;
            m_bubbleDatabase = bubbleDatabase;
            Reset();
        }

        /// <summary>
        /// Forget the history; the board as it is now is the first snapshot.
        /// </summary>
        public void Reset()
        {
            m_history.Clear();
            m_history.Add(m_board.CreateMemento());
            m_current = 0;
        }

        /// <summary>
        /// Record the board as it is now. Anything that could have been redone is dropped.
        /// </summary>
        public void TakeSnapshot()
        {
            if (m_current < m_history.Count - 1)
                m_history.RemoveRange(m_current + 1, m_history.Count - m_current - 1);
            m_history.Add(m_board.CreateMemento());
            m_current = m_history.Count - 1;
        }

        public void Undo()
        {
            if (m_current <= 0)
                return;
            m_current--;
            m_board.LoadMemento(m_history[m_current], m_bubbleDatabase);
        }

        public void Redo()
        {
            if (m_current >= m_history.Count - 1)
                return;
            m_current++;
            m_board.LoadMemento(m_history[m_current], m_bubbleDatabase);
        }
    }
}
